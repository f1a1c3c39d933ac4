/*
 * Places a name and role label on the full-screen map for a linked actor. The actor's world
 * position is projected through the map camera into reference-resolution coordinates, and the
 * label is pushed away from nearby labels by a smoothed offset. DilutedUpdate shows or hides the
 * marker from the actor's discoveredByHero state and rebuilds the neighbour list from
 * Map.Instance.ExtendedMapMarkers. LateUpdate reads that list every frame. Markers join and leave
 * through the map's pending add and remove lists. LinkedActor must be set before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtendedMapMarker : MonoBehaviour
{
    /// <summary>
    /// Markers closer than this push each other apart; candidates are collected up to 100 units
    /// further, so the list made between rebuilds still covers markers drifting into range.
    /// </summary>
    private const float MaximumneighborhoodDistance = 150f;
    private const float MaximumneighborhoodCandidatesDistance = MaximumneighborhoodDistance + 100f;

    public Text NameText;
    public Text DescriptionText;

    [HideInInspector]
    public Actor LinkedActor;

    private System.Collections.Generic.List<ExtendedMapMarker> mNeighborhood;
    private Vector2 mNeighborhoodAvoidanceOffset;
    /// <summary>
    /// Velocity state owned by Vector2.SmoothDamp between frames.
    /// </summary>
    private Vector2 mNeighborhoodAvoidanceOffsetFilteringSpeed;
    /// <summary>
    /// Set when DilutedUpdate activates the marker; drives the scale-in animation.
    /// </summary>
    private float mLastEnableTime;

    private void Start()
    {
        transform.SetParent(Map.Instance.FullScreenMapRawImage.transform, false);
        Map.Instance.ExtendedMapMarkersToAdd.Add(this);
        mNeighborhood = new System.Collections.Generic.List<ExtendedMapMarker>();
        NameText.text = LinkedActor.StoryName;
        DescriptionText.text = LinkedActor.StoryRole;
    }

    private void OnDestroy()
    {
        Map.Instance.ExtendedMapMarkersToRemove.Add(this);
    }

    /// <summary>
    /// A zero anchored position marks the marker as not yet placed, so neighbour handling waits
    /// until LateUpdate has positioned it once.
    /// </summary>
    private void OnEnable()
    {
        ((RectTransform)transform).anchoredPosition = mNeighborhoodAvoidanceOffsetFilteringSpeed = mNeighborhoodAvoidanceOffset = Vector2.zero;
    }

    private void LateUpdate ()
    {
        // When the actor is destroyed, the marker destroys itself, and OnDestroy queues it for
        // removal from the map.
        if (LinkedActor == null)
        {
            Destroy(gameObject);
            return;
        }

        // Viewport coordinates (0 to 1) are scaled to UI units, e.g. (0.5, 0.25) at a 1920x1080
        // reference resolution gives (960, 270).
        Vector2 mapPos = Vector2.Scale(Cameraman.Instance.MapCamera.WorldToViewportPoint(LinkedActor.transform.position), GUIManager.Instance.ReferenceResolution);
        Vector2 desiredNeighborhoodAvoidanceOffset = Vector2.zero;
        if (mNeighborhood.Count > 0 && ((RectTransform)transform).anchoredPosition != Vector2.zero)
        {

            float DesiredNeighborhoodAvoidanceOffsetMagnitude = 0f;
            foreach (var neighbor in mNeighborhood)
            {
                if (neighbor != null && neighbor.gameObject.activeInHierarchy)
                {
                    Vector2 deltaPosition = (((RectTransform)neighbor.transform).anchoredPosition - ((RectTransform)transform).anchoredPosition);
                    float distance = deltaPosition.magnitude;
                    if (distance < MaximumneighborhoodDistance)
                    {
                        // Linear falloff: distance 0 gives 1, 75 gives 0.5, 150 gives 0; a
                        // neighbour 75 units to the right pushes this marker 75 units left, and
                        // pushes from several neighbours add up.
                        float contributionMagnitude = 1f - distance / MaximumneighborhoodDistance;
                        DesiredNeighborhoodAvoidanceOffsetMagnitude += contributionMagnitude;
                        desiredNeighborhoodAvoidanceOffset -= deltaPosition.normalized * MaximumneighborhoodDistance * contributionMagnitude;
                    }
                }
            }
        }
        // Eases toward the target offset with a 0.2 s smoothing time and no speed cap, so labels
        // glide apart instead of jumping.
        mNeighborhoodAvoidanceOffset = Vector2.SmoothDamp(mNeighborhoodAvoidanceOffset, desiredNeighborhoodAvoidanceOffset, ref mNeighborhoodAvoidanceOffsetFilteringSpeed, 0.2f, Mathf.Infinity, Time.deltaTime);
        ((RectTransform)transform).anchoredPosition = mapPos + mNeighborhoodAvoidanceOffset;

        // Grows over 0.5 s with a cubic curve, e.g. at 0.25 s progress 0.5 gives scale 0.125.
        float appearProgress = Mathf.Min(1f, (Time.time - mLastEnableTime) * 2f);
        transform.localScale = Vector3.one * appearProgress * appearProgress * appearProgress;
    }

    public void DilutedUpdate ()
    {
        // LateUpdate does not run on an inactive object, so an undiscovered marker stays hidden
        // and unmoved.
        if (LinkedActor.PluginState.discoveredByHero)
        {
            if (!gameObject.activeInHierarchy)
            {
                mLastEnableTime = Time.time;
                // Starts at zero scale so no full-size frame shows before LateUpdate applies the
                // grow-in.
                transform.localScale = Vector3.zero;
                gameObject.SetActive(true);
            }

            //update neighborhood
            mNeighborhood.Clear();
            if (((RectTransform)transform).anchoredPosition != Vector2.zero)
            {
                foreach (var candidate in Map.Instance.ExtendedMapMarkers)
                {
                    // Other markers that are inactive or not yet placed are left out.
                    if (candidate != null && candidate != this && candidate.gameObject.activeInHierarchy && ((RectTransform)candidate.transform).anchoredPosition != Vector2.zero)
                    {
                        float distanceSquared = (((RectTransform)candidate.transform).anchoredPosition - ((RectTransform)transform).anchoredPosition).sqrMagnitude;
                        // Compares squared lengths against 250 squared (62500), which avoids a
                        // square root.
                        if (distanceSquared < MaximumneighborhoodCandidatesDistance * MaximumneighborhoodCandidatesDistance)
                        {
                            mNeighborhood.Add(candidate);
                        }
                    }                  
                }
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
