/*
 * Tints a queued card by its row and can fade it out and destroy it. InitValues must run first,
 * since it creates the property block and caches the tint id.
 */
using UnityEngine;

public class FX_QueuedCard : MonoBehaviour
{
	public Renderer Render;
	private MaterialPropertyBlock matBlock;
	private int colorId;
	public Color CardColor;
	public int TotalRows;
	public int Row;

	public float colorFloat;

	public void InitValues(int totalRows, int row)
	{
		TotalRows = totalRows;
		Row = row;
		Render = GetComponentInChildren<MeshRenderer>(true);
		matBlock = new MaterialPropertyBlock();
		colorId = Shader.PropertyToID("_TintColor");
		CardColor = Color.white;
	}

	public void SetColor()
	{
		if (Render == null)
		{
			return;
		}

		// Higher rows get darker: with TotalRows 4, Row 0 gives 0.375 and Row 3 gives 0.
		float colorVal = 0.5f - (0.5f / TotalRows) * (Row + 1);
		colorFloat = colorVal;
		CardColor = new Color(colorVal, colorVal, colorVal, 0.5f);
		matBlock.SetColor(colorId, CardColor);
		Render.SetPropertyBlock(matBlock);
	}

	public void FadeOut(float time)
	{
		var fadeOut = LeanTween.value(gameObject, CardColor, Color.clear, time);
		fadeOut.setOnUpdate((Color clear) => 
		{
			if (Render == null)
			{
				return;
			}

			matBlock.SetColor(colorId, clear);
			Render.SetPropertyBlock(matBlock);
		});
		// The card destroys itself when the fade completes.
		fadeOut.setOnComplete(DestroyCard);
	}

	private void DestroyCard()
	{
		Destroy(gameObject);
	}
}
