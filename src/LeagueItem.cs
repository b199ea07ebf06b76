/*
 * Draws one league in the league list: its banner, the icon and minimum trophies of its first
 * tier, and three tier lamps and arrows compared against the player's tier.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class LeagueItem : MonoBehaviour {

	public Image Icon;
	public TextMeshProUGUI Title;
	public TextMeshProUGUI Trophies;
	public List<Image> TierIcons;
	public List<GameObject> TierArrows;
	public Sprite TierOnSprite;
	public Sprite TierOffSprite;
	public Image Banner;

	public void Setup(ProtoLeaderboardLeague league, ProtoLeaderboardTier playerTier)
	{
		// At least three tiers are expected, since tiers[0] through tiers[2] are read.
		var tiers = league.GetTiers();
		Banner.SetSprite(UIManager.GetUISpriteByName(league.Banner));
		Icon.SetSprite(UIManager.GetUISpriteByName(tiers[0].Icon));
		Title.SetText(league.FriendlyName);
		Trophies.SetText(tiers[0].TrophyMin.ToString());
		// The UI lists run in reverse, so TierIcons[2] matches tiers[0]. A tier is lit when the
		// player's tier minimum reaches it: with tiers at 1000, 1400 and 1800 and a player minimum
		// of 1200, only TierIcons[2] is lit.
		this.TierIcons[2].SetSprite(playerTier.TrophyMin >= tiers[0].TrophyMin ? TierOnSprite : TierOffSprite);
		this.TierIcons[1].SetSprite(playerTier.TrophyMin >= tiers[1].TrophyMin ? TierOnSprite : TierOffSprite);
		this.TierIcons[0].SetSprite(playerTier.TrophyMin >= tiers[2].TrophyMin ? TierOnSprite : TierOffSprite);

		// The arrow shows only on the tier equal to the player's current tier.
		TierArrows[2].SetActive(tiers[0] == playerTier);
		TierArrows[1].SetActive(tiers[1] == playerTier);
		TierArrows[0].SetActive(tiers[2] == playerTier);
	}

}
