/*
 * Two child images, "animImg1" and "animImg2", move right at speed world units per second. They
 * are found by name in Start, so both children must exist. Each frame the parent's horizontal
 * extent is measured from its world corners. An image that has moved past the right edge jumps
 * back before the left edge.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 	Scrolls the logo images horizontally across the parent and wraps them around.
/// </summary>

public class LogoAnimation : MonoBehaviour {
	public float rotFactorX = 1f;
	public float rotFactorY = 1f;
	public float rotFactorZ = 1f;
	public float speed = 80;

    RectTransform[] animImageTransforms;
    RectTransform parentTransform;

    // Use this for initialization
    void Start()
    {
        parentTransform = this.transform.GetComponent<RectTransform>();
        animImageTransforms = new RectTransform[2];
        animImageTransforms[0] = this.transform.FindChild("animImg1").GetComponent<RectTransform>();
        animImageTransforms[1] = this.transform.FindChild("animImg2").GetComponent<RectTransform>();
    }


    // Update is called once per frame
    void Update()
    {
        Vector3[] corners = new Vector3[4];
        Vector3[] animCorners = new Vector3[4];
        
        // Get the corners
        parentTransform.GetWorldCorners(corners);

        // The min and max of all four corners give the extent even if the parent is rotated.
        float minX = Mathf.Min(Mathf.Min(corners[0].x, corners[1].x), Mathf.Min(corners[2].x, corners[3].x));
        float maxX = Mathf.Max(Mathf.Max(corners[0].x, corners[1].x), Mathf.Max(corners[2].x, corners[3].x));

        foreach (RectTransform animTransform in animImageTransforms)
        {
            animTransform.GetWorldCorners(animCorners);

            float width = Mathf.Max(Mathf.Max(animCorners[0].x, animCorners[1].x), Mathf.Max(animCorners[2].x, animCorners[3].x)) - 
                          Mathf.Min(Mathf.Min(animCorners[0].x, animCorners[1].x), Mathf.Min(animCorners[2].x, animCorners[3].x));
            
            Vector3 pos = animTransform.position;
            // The motion is scaled by deltaTime, so the speed does not depend on frame rate.
            float x = pos.x + Time.deltaTime * speed;
            
            // Half a width is used on both sides so the jump happens off screen. For example, with
            // the parent spanning 0..400 and an image 200 wide, the image's position resets to
            // -100 once it passes 500.
            if (x > maxX + width * 0.5f)
            {
                x = minX - width * 0.5f;
            }
            
            animTransform.position = new Vector3(x, pos.y, pos.z);
        }
    }
}
