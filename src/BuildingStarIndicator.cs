/*
 * Shows a star count and rarity colour on a badge that follows an object's visual across the
 * screen. SetObject stores the object, terrain and rect transform and fills in the text and stroke
 * colour. Start fetches the canvas group and drives its alpha to 0. After that, LateUpdate shows
 * the badge while the sim object is a battle object and repositions it every frame. Visibility
 * only changes canvas-group alpha, so the object stays active.
 */
using TMPro;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Star-level badge that follows a battle object, starting hidden and shown while the component is
/// active.
/// </summary>
public class BuildingStarIndicator : MonoBehaviour
{
    private RectTransform mRectTransform;
    private RTSBaseObjectUX mObject;
    private BuilderTerrain mTerrain;

    public TextMeshProUGUI LevelText;
    public Image RarityStroke;
    private CanvasGroup mCanvasGroup;

    bool mVisible = false;
    private bool Visible
    {
        get
        {
            return mVisible;
        }
        set
        {
            // This skips repeated alpha writes. Before Start fetches the canvas group, only the
            // flag changes.
            if (value == mVisible)
                return;

            
            if (mCanvasGroup != null)
            {
                mCanvasGroup.alpha = value ? 1.0f : 0.0f;
            }
            
            mVisible = value;
        }
    }

    public void UpdatePosition()
    {
        // Visible starts false, so the calls from SetObject and Start return here. Positioning
        // really begins once LateUpdate sets Visible true.
        if (!Visible ||
            mTerrain == null ||
            mTerrain.ActiveCamera == null ||
            mObject == null ||
            mObject.Visual == null ||
            mObject.Visual.transform == null ||
            transform.parent == null)
        {
            return;
        }
        Vector3 position = Vector3.zero;

        // Viewport coordinates run 0–1, and the Vector2 drops depth. For example, x 0.25 on a
        // width of 800 with pivot 0.5 gives 200 − 400 = −200.
        Vector2 posVP = mTerrain.ActiveCamera.WorldToViewportPoint(mObject.GetVisualPosition());
        // The canvas rect here is two parents up, not three as in the mana badge.
        posVP.x *= transform.parent.parent.GetComponent<RectTransform>().sizeDelta.x;
        posVP.y *= transform.parent.parent.GetComponent<RectTransform>().sizeDelta.y;
        posVP.x -= transform.parent.parent.GetComponent<RectTransform>().sizeDelta.x * transform.parent.parent.GetComponent<RectTransform>().pivot.x;
        posVP.y -= transform.parent.parent.GetComponent<RectTransform>().sizeDelta.y * transform.parent.parent.GetComponent<RectTransform>().pivot.y;
        // Drops the badge 20 px below the projected point.
        position = posVP - new Vector2(0, 20);
        mRectTransform.localScale = Vector3.one;
        mRectTransform.anchoredPosition = position;
        mRectTransform.localPosition = new(mRectTransform.localPosition.x, mRectTransform.localPosition.y, 0);
    }

    public void SetObject(RTSBaseObjectUX obj, int stars, int maxStars, BuilderTerrain terrain)
    {
        mRectTransform = GetComponent<RectTransform>();
        mObject = obj;
        mTerrain = terrain;

        // obj.Visual must be non-null here, since its name is read.
        name = string.Format("{0} (StarIndicator)", obj.Visual.name);

        UIHelperExtensions.SetText(LevelText, stars.ToString());
        RarityStroke.SetColor(UIHelpers.HexToColor(((ProtoCardRarity)obj.ProtoBuilding.AssociatedProtoCard.Rarity.Proto).NonFrameColorHexcode));
        UpdatePosition();
    }

    void Start()
    {
        UpdatePosition();
        
        mCanvasGroup = gameObject.GetComponent<CanvasGroup>();
       
        // Setting mVisible true before Visible = false forces the setter past its equality check,
        // so the alpha really becomes 0.
        mVisible = true;
        Visible = false;
    }

    void LateUpdate()
    {
        if (mObject == null)
        {
            return;
        }

        // If the sim object is not a battle object, Visible is left as it was, so the badge keeps
        // its last state.
        RTSBattleObject building = mObject.SimObject as RTSBattleObject;

        if (building != null)
        {
            // LateUpdate runs only on an active, enabled component, so this sets Visible true
            // whenever a battle object is present.
            Visible = isActiveAndEnabled;
            if (Visible)
            {
                UpdatePosition();
            }
        }
    }

    void OnDestroy()
    {
        mRectTransform = null;
        mObject = null;
        mTerrain = null;

        mCanvasGroup = null;
    }
}
