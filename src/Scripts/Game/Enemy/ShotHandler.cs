/*
 * Draws a tower shot as a line from a tower to an enemy, fades its color and then removes it. The
 * server fills in the two endpoints through Setup, and as sync vars they also reach clients. On
 * each copy, Update redraws the line every frame, counts down the shot's life and recolors it.
 * Only the server destroys the object, which removes it for everyone once the timer runs out.
 */
using Geoglyph.Score;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Game{
	public class ShotHandler : NetworkBehaviour{
		
		[SyncVar]private Vector3 sourcePos;
		[SyncVar]private Vector3 targetPos;
		
		private float liveTimer;
		private float shotLiveTime;
		
		void Start(){
			shotLiveTime = GameManager.Instance.gameParameters.towerShotLiveTime;
			liveTimer = shotLiveTime;
			
			GetComponent<LineRenderer>().GetComponent<Renderer>().sortingOrder = 1;
			
			// Copies the sprite's sorting layer and order so the line draws alongside the sprite.
			var lineRenderer = GetComponent<LineRenderer>();
			var sprite = GetComponent<SpriteRenderer>();
			lineRenderer.sortingLayerID = sprite.sortingLayerID;
			lineRenderer.sortingOrder = sprite.sortingOrder;
		}
		
		[Server]
		public void Setup(GameObject sourceTower, GameObject targetEma) {
			sourcePos = sourceTower.transform.position;
			targetPos = targetEma.transform.position;
		}

		protected void Update(){
			GetComponent<LineRenderer>().SetPosition(0, sourcePos);
			GetComponent<LineRenderer>().SetPosition(1, targetPos);
			GetComponent<LineRenderer>().SetWidth(2, 2);

			liveTimer -= Time.deltaTime;
            if ((liveTimer <= 0) && isServer)
            {
                NetworkServer.Destroy(gameObject);
            }      

			UpdateUI();
		}

		private void UpdateUI(){
			float f = 0.75f;

			// With a 1s life, timer1 is 0.75 and timer2 is 0.25, so at 0.9s left the color sits
			// 40% of the way from start to mid, and at 0.3s left 60% of the way from mid to end.
			float timer1 = f * shotLiveTime;
			float timer2 = shotLiveTime - timer1;
			// Live Time 75% -> 100%
			float tempLifeTimer1 = (liveTimer - timer1) / timer2;
			// Live Time 0% -> 75%
			float tempLifeTimer2 = liveTimer/timer1;


			if(liveTimer > timer1){
				Color c = Color.Lerp(GameTheming.shotColorStart, GameTheming.shotColorMid, 1 - tempLifeTimer1);
				GetComponent<LineRenderer>().SetColors(c,c);
			}
			else{
				Color c = Color.Lerp(GameTheming.shotColorMid, GameTheming.shotColorEnd, 1 - tempLifeTimer2);
				GetComponent<LineRenderer>().SetColors(c,c);
			}
		}
	}
}
