/*
 * Shows one thumbnail per enemy on a bar, placed by its path progress, while the game is in action
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Geoglyph.Game;


public class DangerMapper : MonoBehaviour {
	public GameObject emaThumbPrefab;
	private List<GameObject> _emaThumbs;
	private List<GameObject> _enemies;
	
	void Start() {
		_emaThumbs = new List<GameObject>();
	}

	void Update() {
		if( !GameManager.Instance.IsActionMode() ) {
			return;
		}
		_enemies = GameObject.FindGameObjectsWithTag("Enemy").ToList();
		// Whenever the enemy count changes, every thumbnail is destroyed and rebuilt.
		if( _enemies.Count != _emaThumbs.Count ) {
			foreach( var thumb in _emaThumbs ) {
				Destroy( thumb );
			}
			_emaThumbs.Clear();
			foreach( var ema in _enemies ) {
				var pathProgress = ema.GetComponent<EmaHandler>().PathProgress;
				var newThumb = Instantiate( emaThumbPrefab, Vector3.zero, Quaternion.identity );
				newThumb.transform.SetParent( gameObject.transform, false );
				newThumb.transform.localPosition = CalculatePosition( pathProgress );
				_emaThumbs.Add( newThumb );
			}
		} else {
			// When the count is unchanged, thumbnails are paired with enemies by index, in the
			// order FindGameObjectsWithTag returns them.
			for( var i = 0; i < _emaThumbs.Count; i++ ) {
				var progress = _enemies[i].GetComponent<EmaHandler>().PathProgress;
				_emaThumbs[i].transform.localPosition = CalculatePosition( progress );
			}
		}
	}

	private Vector3 CalculatePosition( float progress ) {
		var rect = GetComponent<RectTransform>().rect;
		// This reduces to -width × progress; for example, a width of 200 and progress 0.25 give an
		// x of -50.
		return new Vector3( rect.width - ( rect.width * progress ) - rect.width, transform.localPosition.y );
	}
}
