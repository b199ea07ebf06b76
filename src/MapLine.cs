/*
 * Draws a dotted connector between two map pips, rotated to point from one to the other and
 * centered between them. Setup places and colors the line once and spawns its dots; LateUpdate
 * re-aims, re-spaces and re-centers it every frame, so it follows the pips when they move.
 */
using UnityEngine;
using UnityEngine.UI;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;



public class MapLine : MonoBehaviour
{
    public UnityEngine.UI.Image PipLine;

	public Transform PipLocation;
	public Transform OtherPipLocation;

	public int NumDots;

	public GameObject Dot;

    public ParticleSystem FX;

	public void Setup(Transform Pip, Transform OtherPip, string color)
	{
		PipLocation = Pip;
		OtherPipLocation = OtherPip;

        GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);

        Vector3 diff = OtherPip.position - Pip.position;
        float rot = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        transform.rotation = Quaternion.Euler(0, 0, rot);

		transform.position = Pip.position + diff / 2;

        Color linecolor = UIHelpers.HexToColor(color);
		PipLine.color = linecolor;

        var psMain = FX.main;
        psMain.startColor = new ParticleSystem.MinMaxGradient(linecolor);

        // One dot per 20 units of distance, and Setup spawns NumDots - 1 copies; a 130-unit gap
        // gives NumDots 6 and five new dots.
        NumDots = (int)(diff.magnitude / 20);
        for (int i = 0; i < NumDots - 1; ++i)
		{
			GameObject newDot = Object.Instantiate(Dot);
			newDot.transform.SetParent(transform);
			newDot.gameObject.SetActive(true);
		}
	}

	void LateUpdate()
	{
        
        Vector3 diff =  OtherPipLocation.position -  PipLocation.position;
        float rot = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        transform.rotation = Quaternion.Euler(0, 0, rot);

        // Spreads dots 25 units wide over the gap: for 130 units and 6 dots, (130 - 150) / 6 is
        // about -3.3.
        GetComponent<HorizontalLayoutGroup>().spacing = (diff.magnitude - (25 * NumDots)) / (NumDots);

        // The center is shifted down by a quarter of the pip's scaled height.
        transform.position = PipLocation.position - new Vector3(0,PipLocation.GetComponent<RectTransform>().rect.height * PipLocation.lossyScale.y/4,0) + diff / 2;
    }

}
