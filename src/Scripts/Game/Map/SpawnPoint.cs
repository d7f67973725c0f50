/*
 * Spawns enemies on the server from this point, and reveals the point once a player reaches it.
 * Setup and SetPath supply the count, interval, speed and path before spawning starts. During
 * action mode, Update spawns one networked clone per interval until the count is reached. The
 * trigger handler shows the point, sends a notification and awards a score once.
 */
using Geoglyph.Notification;
using Geoglyph.Framework.Path;
using Geoglyph.Score;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Game{
	/**
	 * Script for the spawn point.
	 * Makes the player aware of EMA spawn points
	 */
	public class SpawnPoint : NetworkBehaviour {
	    [Header("Spawn Settings")]
	    public int maxSpawns = 10;
	    public float timeBetweenSpawns = 5f;
	    public float emaMovementSpeed = 2f;
	    
	    [Header("Enemy Prefab")]
	    public GameObject enemyPrefab;

	    [Header("Overview Icon")]
	    public GameObject overviewIcon;

		Path path;
	    private float _timeElapsed;
	    private int _enemiesSpawned;
	    private bool _revealed;

		public void Setup(int emasPerSpawn, float emaSpawnTime, float emaSpeed){
			maxSpawns = emasPerSpawn;
			timeBetweenSpawns = emaSpawnTime;
			emaMovementSpeed = emaSpeed;
		}

	    public void SetPath(Path path){
			this.path = path;
		}

		[ServerCallback]
	    private void Update() {
	        if (!GameManager.Instance.IsActionMode() || _enemiesSpawned >= maxSpawns){
	            return;
			}
			// A missing prefab or a zero interval stops spawning, and time spent outside action
			// mode is not counted.
			if (enemyPrefab != null && timeBetweenSpawns != 0){
	            _timeElapsed += Time.deltaTime;

	            if (_timeElapsed > timeBetweenSpawns){
					GameObject clone = Instantiate(enemyPrefab, transform.position, Quaternion.identity);
					clone.transform.SetParent(transform);
					NetworkServer.Spawn(clone);

					EmaHandler ema = clone.GetComponent<EmaHandler>();
					ema.Setup(path, emaMovementSpeed);

					_enemiesSpawned++;
					GameManager.Instance.EmaSpawned();

					// Resetting to zero drops any overshoot, so with a 5s interval each spawn
					// comes slightly more than 5s after the last.
					_timeElapsed = 0;
	            }
	        }
	    }

		// Reveal the spawn point when the player enters
	    private void OnTriggerEnter2D(Collider2D coll){
	        // The _revealed flag makes this run once per instance, and the score is only awarded
	        // on the server.
	        if (coll.gameObject.tag == "Player" && !_revealed){	
				GetComponent<Renderer>().enabled = true;
				overviewIcon.GetComponent<Renderer>().enabled = true;

				NotificationSystem.Send(NotificationSystem.Type.SpawnRevealed);

				if(isServer){
					coll.gameObject.GetComponent<Player>().scoreSystem.OnScoreAction(ScoreSystem.ScoreAction.Spawnpoint);
				}

				_revealed = true;
			}
	    }
	}
}
