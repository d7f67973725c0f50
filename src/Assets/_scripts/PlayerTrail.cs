using Geoglyph.Layers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class PlayerTrail : MonoBehaviour
{
    /// <summary>
    /// Mask for the gameobject the track will follow.
    /// </summary>
    public GameObject mask;

    /// <summary>
    /// The minium distance (Unity Unit) for a new track point.
    /// </summary>
    public float density = 1.0f;

    /// <summary>
    /// The length of the trail.
    /// </summary>
    public int maxLength = 20;

    /// <summary>
    /// The time between track updates.
    /// </summary>
    public float trackUpdate = 0.2f;

    /// <summary>
    /// The time between trackpoint fadouts.
    /// </summary>
    public float fadeLatency = 1.0f;

    /// <summary>
    /// The time if inactivity before the trail fadout starts.
    /// </summary>
    public float fadeStart = 20.0f;

    public ZLayers zLayer = ZLayers.PlayerTrail;

    private LinkedList<GameObject> _go;
    private List<GameObject> _cache;
    private float _idleTime = 0;

    void Start()
    {
        this._go = new LinkedList<GameObject>();
        this._cache = new List<GameObject>();

        Color col = this.gameObject.GetComponent<SpriteRenderer>().color;
        this.gameObject.GetComponent<SpriteRenderer>().color = col;

        for (int i = 0; i < this.maxLength; i++)
        {
            GameObject o =
                Instantiate(this.mask,
                            new Vector3(0, 0, (int)this.zLayer),
                            Quaternion.identity);

            o.GetComponent<SpriteRenderer>().color = col;
            o.transform.SetParent(GameObject.Find("PlayerTracks").transform);

            this._go.AddLast(o);
        }
    
        StartCoroutine(UpdateTrackpoints());
        StartCoroutine(FadeOverTime());
    }

    /// <summary>
    /// Routine that will make the trackpoints disappear by time.
    /// </summary>
    private IEnumerator FadeOverTime()
    {
        while (!Geoglyph.Game.GameManager.Instance.IsFinished())
        {
             if (this._go.Count >1 &&  this._idleTime > this.fadeStart)
             {
                this._go.Last.Value.SetActive(false);
                this._cache.Add(this._go.Last.Value);
                this._go.RemoveLast();
             }

             yield return new WaitForSeconds(this.fadeLatency);
        }
    }

    /// <summary>
    /// Updates the position of the trackpoints.
    /// </summary>
    private IEnumerator UpdateTrackpoints()
    {
        while(!Geoglyph.Game.GameManager.Instance.IsFinished())
        {
            GameObject first = this._go.First.Value;
            GameObject last = this._go.Last.Value;

            this._idleTime += this.trackUpdate;

            if (Vector2.Distance(this.transform.position,
                                    first.transform.position) >= this.density)
            {
                this._idleTime = 0;

                if (this._cache.Count != 0)
                {
                    this._cache[0].transform.position =
                                            this.transform.position;
                    this._cache[0].SetActive(true);
                    
                    this._go.AddFirst(this._cache[0]);
                    this._cache.RemoveAt(0);
                }
                else
                {
                    last.transform.position = this.transform.position;

                    this._go.AddFirst(last);
                    this._go.RemoveLast();
                }
            }

           yield return new WaitForSeconds(this.trackUpdate);
        }
    }
}
