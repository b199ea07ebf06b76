/*
 * Runs a dialog that shows a card going from one level to another. Setup reads the levels from a
 * SetupState, draws the card with its token count, and fills the stat panel with stat rows plus
 * one skill slider for each skill whose level rises. Show starts a timed tween chain that drains
 * the token slider (temple cards skip the drain) and then fires the card animator's "Upgrade"
 * trigger; animation events then fade the stat rows in one after another and mark the upgrade
 * complete. Every tween id goes into one list so that skip and exit can cancel the whole chain.
 * The exit button only works after completion; it fades everything out over 0.3 seconds, pops the
 * dialog and runs OnFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CardUpgradeDialog : DialogBase
{
	/// <summary>
	/// Payload that Setup casts from its object argument; OnFinished is invoked by Exit right after
	/// the dialog is popped.
	/// </summary>
	public sealed class SetupState
	{
		public Action Callback;

		public Action OnFinished;

		public RTSCardInstanceData CardInstance;

		public int UpgradeFromLevel;

		public int UpgradeToLevel;
	}

	public BFFader GroupFader;

	[Header("Card Stats and Skills")]
	public Transform StatPanel;

	public GameObject StatPrefab;

	public SkillXPSlider SkillPrefab;

	private int _fromLevel = 1;

	private int _toLevel = 2;

	/// <summary>
	/// Defaults until Setup overwrites them; the max comes from Proto.MaxStars and decides whether
	/// a skip shows a token count or "MAX".
	/// </summary>
	private int _maxLevel = 12;

	[Header("Upgrading Card")]
	public PlayableCard UpgradeCard;

	public Animator UpgradeCardAnimator;

	public UpgradeCardAnimEvents UpgradeAnimEvents;

	public ParticleSystem TokenSliderDust;

	public ParticleSystem TokenImpactFlashes;

	public GameObject[] TokenSliderElements;

	private RTSCardInstanceData _cardInstance;

	/// <summary>
	/// Holds the ids of every LeanTween this dialog starts, including nested steps added only when
	/// the outer step fires, so cancelAll can stop the chain at any stage.
	/// </summary>
	private List<int> _mergeTweens;

	private List<Animator> _statAnimators;

	/// <summary>
	/// Set by AnimationUpgradeComplete; the exit button needs it, and once it is set a skip click
	/// exits instead of skipping.
	/// </summary>
	private bool _animUpgradeComplete;

	private SetupState _setupState;

	/// <summary>
	/// Non-null once the exit fade has started, so repeated exit clicks do not start a second
	/// sequence.
	/// </summary>
	private Coroutine exitCoroutine;

	/// <summary>
	/// Turns the slider fraction into a token count for the from level: with 30 tokens needed and a
	/// value of 0.5 the text reads "15/30". It is rounded with RoundToInt, and during the drain
	/// tween it makes the text count down.
	/// </summary>
	private void TokenSlider_OnValueChanged(float value)
	{
		if (_setupState.CardInstance != null)
		{
			int tokensForLevel = _setupState.CardInstance.Proto.GetTokensForLevel(_fromLevel);
			UpgradeCard.CountText.SetText(string.Format("{0}/{1}", Mathf.RoundToInt(value * (float)tokensForLevel), tokensForLevel));
		}
	}

	/// <summary>
	/// If the argument is not a SetupState, card and stat setup are skipped and the fields keep
	/// their defaults, but the event handlers are still subscribed and the callback still runs.
	/// </summary>
	public override void Setup(object setupState, Action callback)
	{
		_setupState = setupState as SetupState;
		if (_setupState != null)
		{
			_cardInstance = _setupState.CardInstance;
			_fromLevel = _setupState.UpgradeFromLevel;
			_toLevel = _setupState.UpgradeToLevel;
			_maxLevel = _cardInstance.Proto.MaxStars;
			if (_cardInstance != null)
			{
				SetupMergeCard();
			}
			SetupStatContainer();
		}
		// AnimationUpgradeComplete later removes both of these handlers, and
		// StartShowingStatPanels removes its own.
		UpgradeAnimEvents.onUpgradeAnimComplete += AnimationUpgradeComplete;
		UpgradeAnimEvents.onStartShowingStatPanels += StartShowingStatPanels;
		if (callback != null)
		{
			callback();
		}
	}

	private void SetupMergeCard()
	{
		RTSCardInstanceData firstInstanceofProtoID = Anvil.BuilderSim.CardManager.GetFirstInstanceofProtoID(_cardInstance.Proto.Id);
		UpgradeCard.Setup(new PlayableCard.SetupState
		{
			CardInstanceData = _cardInstance,
			ProtoCard = _cardInstance.Proto,
			CardReference = _cardInstance.CardReference
		});
		// The slider branch is chosen from the first instance with this proto id, not from the
		// passed instance; for temples every TokenSliderElements object is hidden instead.
		if (!firstInstanceofProtoID.IsTemple)
		{
			UpgradeCard.CardCountSlider.SetGameObjectActive(active: true);
			UpgradeCard.CardCountText.SetGameObjectActive(active: false);
			UpgradeCard.CountBacker.SetGameObjectActive(active: false);
			UpgradeCard.CardCountSlider.SetGameObjectActive(active: true);
			if (UpgradeCard.CardCountSlider != null)
			{
				// The slider starts full, and the direct call below writes the full count, for
				// example "30/30", before any tween runs.
				UpgradeCard.CardCountSlider.value = 1f;
				UpgradeCard.CardCountSliderImage.SetColor(UIManager.Instance.GreenButton);
				UpgradeCard.CardCountSlider.onValueChanged.AddListener(TokenSlider_OnValueChanged);
			}
			TokenSlider_OnValueChanged(1f);
		}
		else
		{
			GameObject[] tokenSliderElements = TokenSliderElements;
			foreach (GameObject gameObject in tokenSliderElements)
			{
				gameObject.SetActive(value: false);
			}
		}
		// Shows the from level until the tween chain or a skip switches the text to the to level.
		UpgradeCard.CardLevelText.SetText(_fromLevel.ToString());
	}

	/// <summary>
	/// Builds rows comparing the stats at the from and to levels. A temple combines its own stats
	/// with the spell stats of the first card in the battle deck. A card that is neither a temple,
	/// a spell nor a unit gets only skill rows.
	/// </summary>
	private void SetupStatContainer()
	{
		_statAnimators = new List<Animator>();
		List<Transform> list = new List<Transform>();
		RuntimeCardReference original = new RuntimeCardReference(_cardInstance.CardReference.Id, _fromLevel);
		RuntimeCardReference upTo = new RuntimeCardReference(_cardInstance.CardReference.Id, _toLevel);
		if (_cardInstance.IsTemple)
		{
			RTSCardInstanceData instance = Anvil.BuilderSim.CardManager.GetInstance(Anvil.BuilderSim.Army.BattleDeck[0]);
			RuntimeCardReference original2 = new RuntimeCardReference(instance.CardReference.Id, _fromLevel);
			RuntimeCardReference upTo2 = new RuntimeCardReference(instance.CardReference.Id, _toLevel);
			list = UIHelpers.SetupContainer(StatPrefab, StatPanel.gameObject, UIHelpers.GetTempleStats(original, upTo, !Anvil.BuilderSim.QuestManager.IsFTUEComplete).Concat(UIHelpers.GetSpellCardStats(original2, upTo2, isUpgrade: true)), delegate(UnitInfoStatObject statObject, UIHelpers.StatData statData)
			{
				UIHelpers.OnShowUnitInfoStatObject(statObject, statData);
			});
		}
		else if (_cardInstance.CardReference.ProtoSpell != null)
		{
			list = UIHelpers.SetupStatsForSpellCardUpgrade(original, StatPanel, StatPrefab, upTo, null, isUpgrade: true);
		}
		else if (_cardInstance.CardReference.ProtoUnit != null)
		{
			list = UIHelpers.SetupStatsForCardUpgrade(original, StatPanel, StatPrefab, upTo, FVector2.Zero, null, isUpgrade: true);
		}
		// Skills with IsNotShown are skipped, and a slider is added only when the to-level skill
		// level is strictly higher; a skill at level 3 at both card levels gets no row.
		List<ProtoId> list2 = _cardInstance.CardReference.CardProto.Skills.CopyOrNew();
		for (int i = 0; i < list2.Count; i++)
		{
			ProtoSkill protoSkill = list2[i].Proto as ProtoSkill;
			if (protoSkill.IsNotShown)
			{
				continue;
			}
			int skillLevel = protoSkill.GetSkillLevel(_fromLevel);
			int skillLevel2 = protoSkill.GetSkillLevel(_toLevel);
			if (skillLevel2 > skillLevel)
			{
				SkillXPSlider skillXPSlider = UnityEngine.Object.Instantiate(SkillPrefab, StatPanel);
				skillXPSlider.Setup(protoSkill, skillLevel2, _toLevel, _cardInstance.CardReference.CardProto, upgrade: true);
				list.Add(skillXPSlider.transform);
			}
		}
		// Rows are renamed with their index. Rows without an Animator stay out of _statAnimators,
		// so they never get FadeIn, Skip or FadeOut triggers.
		for (int j = 0; j < list.Count; j++)
		{
			list[j].gameObject.name += $" {j}";
			Animator component = list[j].gameObject.GetComponent<Animator>();
			if (component != null)
			{
				_statAnimators.Add(component);
			}
		}
	}

	/// <summary>
	/// Non-temple timeline: at 0.4 s the sound and particles start, then the slider is tweened from
	/// maxTokens down to 0 over 0.7 s (a/maxTokens runs from 1 to 0). Dust then stops, and 0.5 s
	/// later the flashes stop and the level text turns green with the "Upgrade" trigger, about 1.6
	/// s in all. Temples only wait 0.4 s before the text change and trigger.
	/// </summary>
	private void AnimateUpgrade()
	{
		_mergeTweens = new List<int>();
		if (!_cardInstance.IsTemple)
		{
			int maxTokens = UpgradeCard.CardData.Proto.GetTokensForLevel(_fromLevel);
			// EmissionModule is a struct handle, but setting enabled on these captured copies
			// still changes the particle systems.
			ParticleSystem.EmissionModule dustEm = TokenSliderDust.emission;
			ParticleSystem.EmissionModule flashEm = TokenImpactFlashes.emission;
			_mergeTweens.Add(LeanTween.delayedCall(0.4f, (Action)delegate
			{
				BFAudioManager.PlaySound("ui_card_upgrade_start");
				TokenSliderDust.gameObject.SetActive(value: true);
				TokenImpactFlashes.gameObject.SetActive(value: true);
				dustEm.enabled = true;
				flashEm.enabled = true;
				_mergeTweens.Add(LeanTween.value(UpgradeCard.CardCountSlider.gameObject, delegate(float a)
				{
					UpgradeCard.CardCountSlider.value = a / (float)maxTokens;
				}, maxTokens, 0f, 0.7f).setOnComplete((Action)delegate
				{
					UpgradeCard.CardCountSlider.value = 0f;
					dustEm.enabled = false;
					_mergeTweens.Add(LeanTween.delayedCall(0.5f, (Action)delegate
					{
						flashEm.enabled = false;
						// Removing the listener stops the slider from rewriting CountText after
						// the drain.
						UpgradeCard.CardCountSlider.onValueChanged.RemoveListener(TokenSlider_OnValueChanged);
						UpgradeCard.CardLevelText.SetText(_toLevel.ToString());
						UpgradeCard.CardLevelText.SetColor(Color.green);
						UpgradeCardAnimator.SetTrigger("Upgrade");
					}).id);
				}).id);
			}).id);
		}
		else
		{
			_mergeTweens.Add(LeanTween.delayedCall(0.4f, (Action)delegate
			{
				BFAudioManager.PlaySound("ui_card_upgrade_temple_start");
				UpgradeCard.CardLevelText.SetText(_toLevel.ToString());
				UpgradeCard.CardLevelText.SetColor(Color.green);
				UpgradeCardAnimator.SetTrigger("Upgrade");
			}).id);
		}
	}

	/// <summary>
	/// Runs from an animation event and staggers the FadeIn triggers 0.3 s apart: with 4 rows they
	/// fire at 0, 0.3, 0.6 and 0.9 s. The last one completes the upgrade if the completion event
	/// has not already done so; with no rows, nothing here completes it.
	/// </summary>
	private void StartShowingStatPanels()
	{
		// The list can still be null if this event arrives before Show has run AnimateUpgrade.
		_mergeTweens = _mergeTweens ?? new List<int>();
		float time = 0.3f;
		for (int i = 0; i < _statAnimators.Count; i++)
		{
			Animator animator = _statAnimators[i];
			bool isLast = i == _statAnimators.Count - 1;
			LTDescr item = LeanTween.delayedCall(time * (float)i, (Action)delegate
			{
				animator.SetTrigger("FadeIn");
				if (isLast && !_animUpgradeComplete)
				{
					AnimationUpgradeComplete();
				}
			});
			_mergeTweens.Add(item.id);
		}
		UpgradeAnimEvents.onStartShowingStatPanels -= StartShowingStatPanels;
	}

	/// <summary>
	/// Marks completion and drops both event handlers. If a shared card exists and the upgraded
	/// card ranks higher by IsBetterShareCard, it offers UpdateSharedCardDialog with the new card
	/// reference.
	/// </summary>
	private void AnimationUpgradeComplete()
	{
		_animUpgradeComplete = true;
		UpgradeAnimEvents.onUpgradeAnimComplete -= AnimationUpgradeComplete;
		UpgradeAnimEvents.onStartShowingStatPanels -= StartShowingStatPanels;
		ProtoId sharedCard = Anvil.BuilderSim.SharedCard;
		if (sharedCard.IsNotNull)
		{
			RTSCardInstanceData instance = Anvil.BuilderSim.CardManager.GetInstance(sharedCard);
			if (instance != null)
			{
				RuntimeCardReference original = instance.CardReference;
				if (IsBetterShareCard(original, _cardInstance.CardReference))
				{
					UIManager.Instance.PushDialog<UpdateSharedCardDialog>(_cardInstance.CardReference);
				}
			}
		}
	}

	/// <summary>
	/// While tweens are recorded, a skip cancels them and writes the final state: below max the
	/// count reads "0/" plus the from-level tokens, and at max it reads a green "MAX". Before
	/// completion it then completes the upgrade and sends "Skip" to the card and every stat
	/// animator; after completion a skip acts as the exit button.
	/// </summary>
	public void OnUpgradeSkipClicked()
	{
		if (_mergeTweens != null && _mergeTweens.Count > 0)
		{
			LeanTween.cancelAll(_mergeTweens);
			TokenSliderDust.gameObject.SetActive(value: false);
			TokenImpactFlashes.gameObject.SetActive(value: false);
			if (_toLevel < _maxLevel)
			{
				int tokensForLevel = UpgradeCard.CardData.Proto.GetTokensForLevel(_fromLevel);
				UpgradeCard.CardCountSlider.value = 0f;
				UpgradeCard.CountText.SetText(string.Format("{0}/{1}", 0, tokensForLevel));
			}
			else
			{
				UpgradeCard.CountText.SetText("MAX");
				UpgradeCard.CountText.SetColor(Color.green);
			}
			UpgradeCard.CardLevelText.SetText(_toLevel.ToString());
			UpgradeCard.CardLevelText.SetColor(Color.green);
		}
		if (!_animUpgradeComplete)
		{
			AnimationUpgradeComplete();
			UpgradeCardAnimator.SetTrigger("Skip");
			for (int i = 0; i < _statAnimators.Count; i++)
			{
				_statAnimators[i].SetTrigger("Skip");
			}
		}
		else
		{
			OnExitButtonClicked();
		}
	}

	public override void OnExitButtonClicked()
	{
		// Ignored until the upgrade is complete, and ignored again once the exit sequence is
		// running.
		if (_animUpgradeComplete && exitCoroutine == null)
		{
			if (_mergeTweens != null && _mergeTweens.Count > 0)
			{
				LeanTween.cancelAll(_mergeTweens);
			}
			exitCoroutine = StartCoroutine(ExitSequence());
		}
	}

	/// <summary>
	/// Triggers FadeOut on each stat row and Exit on the card, fades the group over 0.3 s, then
	/// waits the same time before closing.
	/// </summary>
	private IEnumerator ExitSequence()
	{
		BFAudioManager.PlaySound("ui_button_close");
		float fadeTime = 0.3f;
		for (int i = 0; i < _statAnimators.Count; i++)
		{
			Animator animator = _statAnimators[i];
			animator.SetTrigger("FadeOut");
		}
		UpgradeCardAnimator.SetTrigger("Exit");
		GroupFader.Length = fadeTime;
		GroupFader.Hide();
		yield return new WaitForSeconds(fadeTime);
		Exit();
	}

	/// <summary>
	/// Pops this dialog and then runs OnFinished. While the FTUE is incomplete, it also exits the
	/// CardCollectionDialog returned by GetTopDialog, if there is one.
	/// </summary>
	public void Exit()
	{
		UIManager.Instance.PopDialog(this);
		if (_setupState != null && _setupState.OnFinished != null)
		{
			_setupState.OnFinished();
		}
		if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete)
		{
			CardCollectionDialog topDialog = UIManager.Instance.GetTopDialog<CardCollectionDialog>();
			if (topDialog != null)
			{
				topDialog.Exit();
			}
		}
	}

	public override void Show()
	{
		base.Show();
		GroupFader.Show();
		AnimateUpgrade();
	}

	public override void Cleanup()
	{
		// Stopping coroutines prevents a pending ExitSequence from calling Exit after cleanup.
		StopAllCoroutines();
		base.Cleanup();
	}

	/// <summary>
	/// Returns false if either reference is null or both share a proto. Otherwise the higher
	/// ShareScore wins, then higher Stars, then higher rarity Index: with scores equal and stars 3
	/// against 3, rarity index 2 against 1 returns true.
	/// </summary>
	public static bool IsBetterShareCard(RuntimeCardReference original, RuntimeCardReference newCard)
	{
		if (original.IsNull || newCard.IsNull)
		{
			return false;
		}
		if (original.CardProto == newCard.CardProto)
		{
			return false;
		}
		return newCard.ShareScore > original.ShareScore || (newCard.ShareScore == original.ShareScore && newCard.Stars > original.Stars) || (newCard.ShareScore == original.ShareScore && newCard.Stars == original.Stars && ((ProtoCardRarity)newCard.CardProto.Rarity.Proto).Index > ((ProtoCardRarity)original.CardProto.Rarity.Proto).Index);
	}
}
