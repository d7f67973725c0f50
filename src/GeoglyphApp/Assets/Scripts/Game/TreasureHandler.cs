/*
 * Runs on the server as a timed pickup: when an object tagged Player enters its trigger, that
 * player gets a notification, a treasure score action and one more available tower, and the pickup
 * is destroyed; otherwise it destroys itself when its countdown expires.
 */
using UnityEngine;
using UnityEngine.Networking;
using Geoglyph.Notification;
using Geoglyph.Score;


public class TreasureHandler : NetworkBehaviour {
	[SerializeField] float _timeTillDespawn = 60;

	[Server] void OnTriggerEnter2D(Collider2D coll) {
		if(coll.gameObject.tag == "Player") {
			NotificationSystem.Send( coll.gameObject, NotificationSystem.Type.ScannerCollected );

			coll.gameObject.GetComponent<Geoglyph.Game.Player>().scoreSystem.OnScoreAction( ScoreSystem.ScoreAction.Treasure );

			coll.gameObject.GetComponent<Geoglyph.Game.Player>().NetworkavailableTowers
				= coll.gameObject.GetComponent<Geoglyph.Game.Player>().availableTowers
				+ 1;

			NetworkServer.Destroy( gameObject );
		}
	}

	[ServerCallback] void Update() {
		// Counts down in frame time, so the default of 60 removes the pickup about 60 seconds
		// after the server starts updating it.
		_timeTillDespawn -= Time.deltaTime;
		if( _timeTillDespawn <= 0 ) {
			NetworkServer.Destroy( gameObject );
		}
	}
}
