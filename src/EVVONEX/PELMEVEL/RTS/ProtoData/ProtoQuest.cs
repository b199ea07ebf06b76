/*
 * Defines one quest as loadable data: its prerequisite quest ids, counters, logic nodes for
 * activation, completion and failure, and a large set of flags, names, ids and definitions for
 * what happens on activation or completion. The default constructor creates empty lists and sets
 * defaults. Load then fills every field from a BinaryReader in one fixed order, after ProtoBase
 * has read its own part. A copy constructor builds a new quest from an existing one. GetHashCode
 * returns a number stored in the data rather than one computed from the fields. Small accessors
 * look up counters and battle definitions, or derive flags such as IsFTUE and HasParent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	/// <summary>
	/// The category attribute tags this type as quest data; every field is public and set directly
	/// by Load or by the copy constructor.
	/// </summary>
	[ProtoDataCategoryName("quests")]
	public sealed class ProtoQuest : ProtoBase
	{
		/// <summary>
		/// Read first after the base data; the list object is created in the constructor and handed
		/// to reader.ReadList, so it must not be null when Load runs.
		/// </summary>
		public List<ProtoId> QuestIdsRequiredForActivation;
		/// <summary>
		/// Searched by GetProtoCounter and filtered by CountersToBeCompleted; both walk the list in
		/// stored order.
		/// </summary>
		public List<ProtoQuestCounter> Counters;

		/// <summary>
		/// These three nodes stay null when absent: Load reads them with ReadNullable, and the copy
		/// constructor clones only the ones that are not null.
		/// </summary>
		public ProtoQuestLogicNode CompletionRequirementsNode;
		public ProtoQuestLogicNode ActivationRequirementsNode;
		public ProtoQuestLogicNode FailureRequirementsNode;

		/// <summary>
		/// Read in Load as the first three booleans after the three logic nodes, in the order
		/// mMarkComplete, InBattle, Optional.
		/// </summary>
		public bool mMarkComplete;
		public bool InBattle;

		public bool Optional;

		public bool DisableCitizensOnActivation;
		public bool EnableCitizensOnActivation;
		public bool PandoraFreeOfferOnActivation;
		public bool ForcePeriodicUpdate;
		public bool RestoreAllNontempleBuildingsOnActivation;
		public bool Preferred;
		public bool IsGodQuest;
		public ProtoId RestoreBuildingProtoOnActivation;

		public ShowDialogDefinition DialogToShowOnActivation;
		public QuestDetails QuestDetails;
		public ShowArrowDefinition ArrowToShowOnActivation;
		public HighlightItemDefinition HighlightItemOnActivation;
		public QuestShowMeDefinition QuestShowMe;
		public CameraMoveDefinition CameraMoveOnActivation;

		public String GarrisonSpawnOnActivation;

		public bool EnableManaRegenOnActivation;

		/// <summary>
		/// Created empty in the constructor and filled by Load after the UI show and hide lists.
		/// </summary>
		public List<ProtoDialog.ProtoButtonAction> ActionsOnActivation;
		public List<String> EnableButtonsOnActivation;
		public List<String> DisableButtonsOnActivation;

		public List<String> EnableButtonsOnCompletion;
		public List<String> DisableButtonsOnCompletion;

		public List<String> EnableBuildingsOnActivation;
		public List<String> DisableBuildingsOnActivation;

		public List<String> EnableBuildingsOnCompletion;
		public List<String> DisableBuildingsOnCompletion;

		public String AnimTriggerToSetOnActivation;
		public String AnimBoolToSetOnActivation;
		public String AnimTriggerTargetOnActivation;
		public String InstakillTargetOnActivation;

		/// <summary>
		/// Each Enable/Disable pair below is two separate booleans, each read on its own in Load;
		/// nothing in this type stops both of a pair from being true.
		/// </summary>
		public bool EnableLongTapOnActivation;
		public bool DisableLongTapOnActivation;

		public bool EnableBuildingMovementOnActivation;
		public bool DisableBuildingMovementOnActivation;

		public bool EnableBuildingMovementOnCompletion;
		public bool DisableBuildingMovementOnCompletion;

		public bool TempleSetVisibleOnActivation;

		public bool	EnableWorldNodeClickOnActivation;
		public bool	DisableWorldNodeClickOnActivation;

		public bool	EnableWorldNodeClickOnCompletion;
		public bool	DisableWorldNodeClickOnCompletion;

		public bool ExitCampaignMenuOnActivation;

		public bool	EnableFogClickOnActivation;
		public bool	DisableFogClickOnActivation;

		public bool	EnableFogClickOnCompletion;
		public bool	DisableFogClickOnCompletion;

		public bool	EnableHomeOnOdysseyClickOnActivation;
		public bool	DisableHomeOnOdysseyClickOnActivation;

		public bool	EnableHomeOnOdysseyClickOnCompletion;
		public bool	DisableHomeOnOdysseyClickOnCompletion;

		public bool	EnableDeselectionOnActivation;
		public bool	DisableDeselectionOnActivation;

		public bool	EnableDeselectionOnCompletion;
		public bool	DisableDeselectionOnCompletion;

		public bool	EnableCameraMovementOnActivation;
		public bool	DisableCameraMovementOnActivation;

		public bool	EnableCameraMovementOnCompletion;
		public bool	DisableCameraMovementOnCompletion;

		public bool	EnableGameFeedOnActivation;
		public bool	DisableGameFeedOnActivation;

		public bool	EnableGameFeedOnCompletion;
		public bool	DisableGameFeedOnCompletion;

		public List<String> PlayMusicOnActivation;
		public List<String> ShowUIOnActivation;
		public List<String> HideUIOnActivation;
		public List<String> ShowUIOnCompletion;
		public List<String> HideUIOnCompletion;

		public bool CompleteFTUEOnCompletion;

		/// <summary>
		/// Starts as an empty string; Load does not assign it.
		/// </summary>
		public String RequiredOpenDialog = String.Empty;

		public bool DisplayInQuestViewer;

		public bool ManagerActivated;

		public bool ShowMeOnActivation;
		public bool EndBattleOnActivation;

		public bool ClearDeckOnActivation;
		public bool AutoFillDeckOnActivation;
		public bool ShowVersusOnActivation;
		public bool HideDeployZoneOnActivation;

		public bool OpenChestOnActivation;

		public bool ShowRaveOnActivation;
		public bool HideRaveOnActivation;

		public bool IsJitftue;

		/// <summary>
		/// Starts at FixedPointNumber.Zero until Load reads a stored value.
		/// </summary>
		public FixedPointNumber PerformActionDelay = FixedPointNumber.Zero;

		public bool OpenChestDialogOnActivation;
		public bool CloseChestDialogOnActivation;

		public bool SuppressSocialOnStartup;
		public LocalizedString SetTipOfTheDayOnActivation;

		public bool JitFTUEBlocker;

		public bool ShowTempleCardInfoOnActivation;

		public bool IsHiddenQuest;
		public bool HighlightManaBarOnActivation;
		public bool UnhighlightManaBarOnActivation;

		public bool ClosePlaceCardOverlay;

		public bool PauseBattleOnActivation;
		public bool UnpauseBattleOnActivation;

		/// <summary>
		/// Starts empty; Load overwrites it with reader.ReadString.
		/// </summary>
		public String AssignFTUEBattleOnActivation = String.Empty;

		public String AmbientSpawnOnActivation = String.Empty;
		/// <summary>
		/// Starts as ProtoId.Null; Load reads the stored id after the AI battle definition.
		/// </summary>
		public ProtoId AmbientSpawnOnActivationId = ProtoId.Null;

		/// <summary>
		/// Created inline; Load replaces it with the list returned by reader.ReadList.
		/// </summary>
		public List<String> SetDeckOnActivation = new List<String>();

		public String ClickButtonOnActivation = String.Empty;

		/// <summary>
		/// Starts at -1; Load overwrites it with a 7-bit encoded integer, so any stored value
		/// replaces the default.
		/// </summary>
		public int SetTrophiesAwardedOnActivation = -1;

		/// <summary>
		/// These ids start as ProtoId.Null, so a quest built without Load has no rewards, chest or
		/// parent.
		/// </summary>
		public ProtoId RewardsToGrantOnActivationId = ProtoId.Null;

		public ProtoId RewardsToGrantOnCompletionId = ProtoId.Null;

		public ProtoId ChestToGrantOnCompletionId = ProtoId.Null;

		/// <summary>
		/// HasParent tests this id, so it returns false while the id is ProtoId.Null.
		/// </summary>
		public ProtoId ParentQuestId = ProtoId.Null;

		/// <summary>
		/// These three UX node lists are created empty here and filled by Load, one after another,
		/// after AmbientSpawnOnActivationId.
		/// </summary>
		public List<ProtoQuestLogicNode> ActivationUXLogicNodes = new List<ProtoQuestLogicNode>();

		public List<ProtoQuestLogicNode> CompletionUXLogicNodes = new List<ProtoQuestLogicNode>();

		public List<ProtoQuestLogicNode> FailureUXLogicNodes = new List<ProtoQuestLogicNode>();

		public AITroopDeployment DeploymentOnActivation;

		public AIBattleDefinition PerformAIBattleOnActivation;

		public PveBattleDefinition PerformPveBattleOnActivation;

		public SuggestGameFeedDefinition SuggestGameFeedOnCompletion;

		public bool CompleteOnSessionRestart;

		/// <summary>
		/// The default constructor sets this to LimitType.Once; Load replaces it with a value cast
		/// from a 7-bit encoded integer.
		/// </summary>
		public LimitType Limit;

		public bool IsSocial;

		public String PlaySound;

		/// <summary>
		/// Holds -1 until Load reads a 32-bit value from the stream; GetHashCode returns this field
		/// as it is.
		/// </summary>
		private int mHashCode = -1;

		/// <summary>
		/// Creates every list that Load later passes to ReadList, so Load can fill them without a
		/// null list; booleans are set to false explicitly, the same as their defaults.
		/// </summary>
		public ProtoQuest()
		{
			QuestIdsRequiredForActivation = new List<ProtoId>();
			Counters = new List<ProtoQuestCounter>();
			GarrisonSpawnOnActivation = String.Empty;
			EnableManaRegenOnActivation = false;
			ClickButtonOnActivation = String.Empty;
			EnableButtonsOnActivation = new List<String>();
			DisableButtonsOnActivation = new List<String>();
			EnableButtonsOnCompletion = new List<String>();
			DisableButtonsOnCompletion = new List<String>();
			PlayMusicOnActivation = new List<String>();
			ShowUIOnActivation = new List<String>();
			HideUIOnActivation = new List<String>();
			ShowUIOnCompletion = new List<String>();
			HideUIOnCompletion = new List<String>();
			EnableBuildingsOnActivation = new List<String>();
			DisableBuildingsOnActivation = new List<String>();
			EnableBuildingsOnCompletion = new List<String>();
			DisableBuildingsOnCompletion = new List<String>();
			// Load calls Load on this value, so the constructor gives it
			// LocalizedString.Uninitialized first.
			SetTipOfTheDayOnActivation = LocalizedString.Uninitialized;
			ClosePlaceCardOverlay = false;
			ActionsOnActivation = new List<ProtoDialog.ProtoButtonAction>();
			EnableBuildingMovementOnActivation = false;
			DisableBuildingMovementOnActivation = false;
			EnableBuildingMovementOnCompletion = false;
			DisableBuildingMovementOnCompletion = false;
			EnableDeselectionOnActivation = false;
			DisableDeselectionOnActivation = false;
			EnableDeselectionOnCompletion = false;
			DisableDeselectionOnCompletion = false;
			EnableCameraMovementOnActivation = false;
			DisableCameraMovementOnActivation = false;
			EnableCameraMovementOnCompletion = false;
			DisableCameraMovementOnCompletion = false;
			EnableWorldNodeClickOnActivation = false;
			DisableWorldNodeClickOnActivation = false;
			EnableWorldNodeClickOnCompletion = false;
			DisableWorldNodeClickOnCompletion = false;
			EnableFogClickOnActivation = false;
			DisableFogClickOnActivation = false;
			EnableFogClickOnCompletion = false;
			DisableFogClickOnCompletion = false;
			EnableHomeOnOdysseyClickOnActivation = false;
			DisableHomeOnOdysseyClickOnActivation = false;
			EnableHomeOnOdysseyClickOnCompletion = false;
			DisableHomeOnOdysseyClickOnCompletion = false;
			EnableGameFeedOnActivation = false;
			DisableGameFeedOnActivation = false;
			EnableGameFeedOnCompletion = false;
			DisableGameFeedOnCompletion = false;
			IsGodQuest = false;
			IsSocial = false;
			// Once is the limit for a quest that is not loaded from data.
			Limit = LimitType.Once;
		}

		/// <summary>
		/// Builds a new quest from q, giving many lists their own copies while other reference
		/// fields still point at the same objects as q; every list passed to new List&lt;T&gt; must
		/// be non-null in q, or the constructor throws.
		/// </summary>
		public ProtoQuest(ProtoQuest q)
		{
			// Name is the one ProtoBase member set here.
			Name = q.Name;
			// new List<T>(source) copies the references into a new list, so adding or removing
			// here does not change q, but the ProtoId and counter elements are the same ones.
			QuestIdsRequiredForActivation = new List<ProtoId>(q.QuestIdsRequiredForActivation);
			Counters = new List<ProtoQuestCounter>(q.Counters);

			// Each requirement node is cloned through the ProtoQuestLogicNode copy constructor
			// only when q has one; otherwise the field stays null.
			if (q.CompletionRequirementsNode != null)
			{
				CompletionRequirementsNode = new ProtoQuestLogicNode(q.CompletionRequirementsNode);
			}
			if (q.ActivationRequirementsNode != null)
			{
				ActivationRequirementsNode = new ProtoQuestLogicNode(q.ActivationRequirementsNode);
			}
			if (q.FailureRequirementsNode != null)
			{
				FailureRequirementsNode = new ProtoQuestLogicNode(q.FailureRequirementsNode);
			}

			EnableButtonsOnActivation = new List<String>(q.EnableButtonsOnActivation);
			DisableButtonsOnActivation = new List<String>(q.DisableButtonsOnActivation);

			EnableButtonsOnCompletion = new List<String>(q.EnableButtonsOnCompletion);
			DisableButtonsOnCompletion = new List<String>(q.DisableButtonsOnCompletion);

			GarrisonSpawnOnActivation = q.GarrisonSpawnOnActivation;

			EnableManaRegenOnActivation = q.EnableManaRegenOnActivation;
			ClickButtonOnActivation = q.ClickButtonOnActivation;
			ActionsOnActivation = new List<ProtoDialog.ProtoButtonAction>(q.ActionsOnActivation);

			EnableBuildingsOnActivation = new List<String>(q.EnableBuildingsOnActivation);
			DisableBuildingsOnActivation = new List<String>(q.DisableBuildingsOnActivation);

			EnableBuildingsOnCompletion = new List<String>(q.EnableBuildingsOnCompletion);
			DisableBuildingsOnCompletion = new List<String>(q.DisableBuildingsOnCompletion);

			AnimTriggerTargetOnActivation = q.AnimTriggerTargetOnActivation;
			AnimBoolToSetOnActivation = q.AnimBoolToSetOnActivation;
			AnimTriggerToSetOnActivation = q.AnimTriggerToSetOnActivation;
			EnableCitizensOnActivation = q.EnableCitizensOnActivation;
			DisableCitizensOnActivation = q.DisableCitizensOnActivation;
			SetTipOfTheDayOnActivation = q.SetTipOfTheDayOnActivation;
			ClosePlaceCardOverlay = q.ClosePlaceCardOverlay;
			InstakillTargetOnActivation = q.InstakillTargetOnActivation;
			AssignFTUEBattleOnActivation = q.AssignFTUEBattleOnActivation;

			EnableLongTapOnActivation = q.EnableLongTapOnActivation;
			DisableLongTapOnActivation = q.DisableLongTapOnActivation;

			EnableBuildingMovementOnActivation = q.EnableBuildingMovementOnActivation;
			DisableBuildingMovementOnActivation = q.DisableBuildingMovementOnActivation;

			EnableBuildingMovementOnCompletion = q.EnableBuildingMovementOnCompletion;
			DisableBuildingMovementOnCompletion = q.DisableBuildingMovementOnCompletion;

			EnableDeselectionOnActivation = q.EnableDeselectionOnActivation;
			DisableDeselectionOnActivation = q.DisableDeselectionOnActivation;

			EnableDeselectionOnCompletion = q.EnableDeselectionOnCompletion;
			DisableDeselectionOnCompletion = q.DisableDeselectionOnCompletion;

			EnableCameraMovementOnActivation = q.EnableCameraMovementOnActivation;
			DisableCameraMovementOnActivation = q.DisableCameraMovementOnActivation;

			EnableCameraMovementOnCompletion = q.EnableCameraMovementOnCompletion;
			DisableCameraMovementOnCompletion = q.DisableCameraMovementOnCompletion;

			EnableWorldNodeClickOnActivation = q.EnableWorldNodeClickOnActivation;
			DisableWorldNodeClickOnActivation = q.DisableWorldNodeClickOnActivation;

			EnableWorldNodeClickOnCompletion = q.EnableWorldNodeClickOnCompletion;
			DisableWorldNodeClickOnCompletion = q.DisableWorldNodeClickOnCompletion;

			EnableFogClickOnActivation = q.EnableFogClickOnActivation;
			DisableFogClickOnActivation = q.DisableFogClickOnActivation;

			EnableFogClickOnCompletion = q.EnableFogClickOnCompletion;
			DisableFogClickOnCompletion = q.DisableFogClickOnCompletion;

			EnableHomeOnOdysseyClickOnActivation = q.EnableHomeOnOdysseyClickOnActivation;
			DisableHomeOnOdysseyClickOnActivation = q.DisableHomeOnOdysseyClickOnActivation;

			EnableHomeOnOdysseyClickOnCompletion = q.EnableHomeOnOdysseyClickOnCompletion;
			DisableHomeOnOdysseyClickOnCompletion = q.DisableHomeOnOdysseyClickOnCompletion;

			EnableGameFeedOnActivation = q.EnableGameFeedOnActivation;
			DisableGameFeedOnActivation = q.DisableGameFeedOnActivation;

			EnableGameFeedOnCompletion = q.EnableGameFeedOnCompletion;
			DisableGameFeedOnCompletion = q.DisableGameFeedOnCompletion;

			ShowUIOnActivation = new List<String>(q.ShowUIOnActivation);
			PlayMusicOnActivation = new List<String>(q.PlayMusicOnActivation);
			HideUIOnActivation = new List<String>(q.HideUIOnActivation);

			ShowUIOnCompletion = new List<String>(q.ShowUIOnCompletion);
			HideUIOnCompletion = new List<String>(q.HideUIOnCompletion);

			RequiredOpenDialog = q.RequiredOpenDialog;

			IsJitftue = q.IsJitftue;
			SuppressSocialOnStartup = q.SuppressSocialOnStartup;

			PerformActionDelay = q.PerformActionDelay;

			mMarkComplete = q.mMarkComplete;
			Optional = q.Optional;
			InBattle = q.InBattle;
			RestoreAllNontempleBuildingsOnActivation = q.RestoreAllNontempleBuildingsOnActivation;
			PandoraFreeOfferOnActivation = q.PandoraFreeOfferOnActivation;
			RestoreBuildingProtoOnActivation = q.RestoreBuildingProtoOnActivation;
			ForcePeriodicUpdate = q.ForcePeriodicUpdate;
			CompleteFTUEOnCompletion = q.CompleteFTUEOnCompletion;
			ClearDeckOnActivation = q.ClearDeckOnActivation;
			SetDeckOnActivation = q.SetDeckOnActivation;

			JitFTUEBlocker = q.JitFTUEBlocker;

			AutoFillDeckOnActivation = q.AutoFillDeckOnActivation;
			ShowVersusOnActivation = q.ShowVersusOnActivation;
			HideDeployZoneOnActivation = q.HideDeployZoneOnActivation;
			ShowRaveOnActivation = q.ShowRaveOnActivation;
			HideRaveOnActivation = q.HideRaveOnActivation;

			OpenChestDialogOnActivation = q.OpenChestDialogOnActivation;
			CloseChestDialogOnActivation = q.CloseChestDialogOnActivation;

			ShowTempleCardInfoOnActivation = q.ShowTempleCardInfoOnActivation;
			TempleSetVisibleOnActivation = q.TempleSetVisibleOnActivation;
			ExitCampaignMenuOnActivation = q.ExitCampaignMenuOnActivation;
			// Definition objects such as this one are assigned by reference, so changing one of
			// them through the copy also changes it for q.
			HighlightItemOnActivation = q.HighlightItemOnActivation;
			QuestShowMe = q.QuestShowMe;
			SetTrophiesAwardedOnActivation = q.SetTrophiesAwardedOnActivation;

			OpenChestOnActivation = q.OpenChestOnActivation;
			DialogToShowOnActivation = q.DialogToShowOnActivation;
			AmbientSpawnOnActivationId = q.AmbientSpawnOnActivationId;
			QuestDetails = q.QuestDetails;
			ArrowToShowOnActivation = q.ArrowToShowOnActivation;
			CameraMoveOnActivation = q.CameraMoveOnActivation;
			DisplayInQuestViewer = q.DisplayInQuestViewer;
			SuggestGameFeedOnCompletion = q.SuggestGameFeedOnCompletion;
			ManagerActivated = q.ManagerActivated;
			ShowMeOnActivation = q.ShowMeOnActivation;
			EndBattleOnActivation = q.EndBattleOnActivation;
			RewardsToGrantOnActivationId = q.RewardsToGrantOnActivationId;
			RewardsToGrantOnCompletionId = q.RewardsToGrantOnCompletionId;
			ChestToGrantOnCompletionId = q.ChestToGrantOnCompletionId;
			ParentQuestId = q.ParentQuestId;
			PerformAIBattleOnActivation = q.PerformAIBattleOnActivation;
			DeploymentOnActivation = q.DeploymentOnActivation;
			PerformPveBattleOnActivation = q.PerformPveBattleOnActivation;
			// These three UX lists are assigned, not copied, so the new quest and q hold the same
			// list objects.
			ActivationUXLogicNodes = q.ActivationUXLogicNodes;
			CompletionUXLogicNodes = q.CompletionUXLogicNodes;
			FailureUXLogicNodes = q.FailureUXLogicNodes;
			CompleteOnSessionRestart = q.CompleteOnSessionRestart;
			PauseBattleOnActivation = q.PauseBattleOnActivation;
			UnpauseBattleOnActivation = q.UnpauseBattleOnActivation;
			IsSocial = q.IsSocial;

			Limit = q.Limit;

			PlaySound = q.PlaySound;

			IsHiddenQuest = q.IsHiddenQuest;

			HighlightManaBarOnActivation = q.HighlightManaBarOnActivation;
			UnhighlightManaBarOnActivation = q.UnhighlightManaBarOnActivation;

			Preferred = q.Preferred;

			IsGodQuest = q.IsGodQuest;
		}

		/// <summary>
		/// Returns the definition read in Load, or null when its presence flag in the data was
		/// false.
		/// </summary>
		public ShowDialogDefinition GetDialogToShowOnActivation(QuestManager man)
		{
			return DialogToShowOnActivation;
		}

		/// <summary>
		/// Returns the details read in Load, or null when the qd flag was false.
		/// </summary>
		public QuestDetails GetQuestDetails(QuestManager man)
		{
			return QuestDetails;
		}

		/// <summary>
		/// True only when all four tests pass; for example, a quest with DisplayInQuestViewer
		/// false, no SuggestGameFeedOnCompletion, IsJitftue false and IsHiddenQuest false counts as
		/// FTUE, and setting any one of them makes it false.
		/// </summary>
		public bool IsFTUE
		{
			get { return !DisplayInQuestViewer && SuggestGameFeedOnCompletion == null && !IsJitftue && !IsHiddenQuest; }
		}

		/// <summary>
		/// Linear scan of Counters comparing Name with ==; with duplicate names the first counter
		/// in list order wins, and a name with no match returns null.
		/// </summary>
		public ProtoQuestCounter GetProtoCounter(String name)
		{
			foreach (var it in Counters)
			{
				if (it.Name == name)
				{
					return it;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds a new list on each call, holding the name of each counter that has a description
		/// or an image; a counter with neither is left out.
		/// </summary>
		public List<String> CountersToBeCompleted
		{
			get
			{
				List<String> list = new List<string>();
				foreach (var the in Counters)
				{
					// The description is cast to String before the comparison with String.Empty,
					// so an empty description counts as absent only when the conversion gives
					// exactly "".
					if ((String)the.Description != String.Empty || the.Image != null)
					{
						list.Add(the.Name);
					}
				}

				return list;
			}
		}

		/// <summary>
		/// A quest holds at most one AI battle, so this returns it only when its Name equals the
		/// requested name and returns null in every other case.
		/// </summary>
		public AIBattleDefinition GetAIBattleDefinition(String name)
		{
			if (PerformAIBattleOnActivation != null && PerformAIBattleOnActivation.Name == name)
			{
				return PerformAIBattleOnActivation;
			}
			return null;
		}

		/// <summary>
		/// Works the same way as GetAIBattleDefinition for the single PvE battle: null when none is
		/// loaded or the names differ.
		/// </summary>
		public PveBattleDefinition GetPveBattleDefinition(String name)
		{
			if (PerformPveBattleOnActivation != null && PerformPveBattleOnActivation.Name == name)
			{
				return PerformPveBattleOnActivation;
			}
			return null;
		}

		/// <summary>
		/// False for a new quest, whose ParentQuestId defaults to ProtoId.Null.
		/// </summary>
		public bool HasParent
		{
			get { return ParentQuestId.IsNotNull; }
		}

		/// <summary>
		/// Reads every field in one fixed order that must match the order the data was written in;
		/// moving, adding or removing any read shifts all later reads and corrupts them.
		/// </summary>
		public override void Load(BinaryReader reader)
		{
			// The base part comes first in the stream, so it has to be read before any quest
			// field.
			base.Load(reader);
			reader.ReadList(QuestIdsRequiredForActivation);
			reader.ReadList(Counters);
			// The three logic nodes are read in the order completion, activation, failure.
			reader.ReadNullable(out CompletionRequirementsNode);
			reader.ReadNullable(out ActivationRequirementsNode);
			reader.ReadNullable(out FailureRequirementsNode);
			mMarkComplete = reader.ReadBoolean();
			InBattle = reader.ReadBoolean();
			Optional = reader.ReadBoolean();
			PandoraFreeOfferOnActivation = reader.ReadBoolean();
			CompleteFTUEOnCompletion = reader.ReadBoolean();

			// Each optional definition is preceded by a presence boolean; when it is false nothing
			// more is read and the field keeps its earlier value, null for a newly built quest.
			if (reader.ReadBoolean())
			{
				DialogToShowOnActivation = new ShowDialogDefinition();
				DialogToShowOnActivation.Load(reader);
			}

			if (reader.ReadBoolean())
			{
				ArrowToShowOnActivation = new ShowArrowDefinition();
				ArrowToShowOnActivation.Load(reader);
			}

			if (reader.ReadBoolean())
			{
				HighlightItemOnActivation = new HighlightItemDefinition();
				HighlightItemOnActivation.Load(reader);
			}

			if (reader.ReadBoolean())
			{
				QuestShowMe = new QuestShowMeDefinition();
				QuestShowMe.Load(reader);
			}

			if (reader.ReadBoolean())
			{
				CameraMoveOnActivation = new CameraMoveDefinition();
				CameraMoveOnActivation.Load(reader);
			}

			reader.ReadList(EnableButtonsOnActivation);
			reader.ReadList(DisableButtonsOnActivation);
			reader.ReadList(EnableButtonsOnCompletion);
			reader.ReadList(DisableButtonsOnCompletion);

			reader.ReadList(EnableBuildingsOnActivation);
			reader.ReadList(DisableBuildingsOnActivation);

			reader.ReadList(EnableBuildingsOnCompletion);
			reader.ReadList(DisableBuildingsOnCompletion);

			EnableBuildingMovementOnActivation = reader.ReadBoolean();
			DisableBuildingMovementOnActivation = reader.ReadBoolean();

			EnableBuildingMovementOnCompletion = reader.ReadBoolean();
			DisableBuildingMovementOnCompletion = reader.ReadBoolean();

			EnableDeselectionOnActivation = reader.ReadBoolean();
			DisableDeselectionOnActivation = reader.ReadBoolean();

			EnableDeselectionOnCompletion = reader.ReadBoolean();
			DisableDeselectionOnCompletion = reader.ReadBoolean();

			EnableCameraMovementOnActivation = reader.ReadBoolean();
			DisableCameraMovementOnActivation = reader.ReadBoolean();

			EnableCameraMovementOnCompletion = reader.ReadBoolean();
			DisableCameraMovementOnCompletion = reader.ReadBoolean();

			EnableFogClickOnActivation = reader.ReadBoolean();
			DisableFogClickOnActivation = reader.ReadBoolean();

			EnableFogClickOnCompletion = reader.ReadBoolean();
			DisableFogClickOnCompletion = reader.ReadBoolean();

			EnableWorldNodeClickOnActivation = reader.ReadBoolean();
			DisableWorldNodeClickOnActivation = reader.ReadBoolean();

			EnableWorldNodeClickOnCompletion = reader.ReadBoolean();
			DisableWorldNodeClickOnCompletion = reader.ReadBoolean();

			EnableHomeOnOdysseyClickOnActivation = reader.ReadBoolean();
			DisableHomeOnOdysseyClickOnActivation = reader.ReadBoolean();

			EnableHomeOnOdysseyClickOnCompletion = reader.ReadBoolean();
			DisableHomeOnOdysseyClickOnCompletion = reader.ReadBoolean();

			EnableGameFeedOnActivation = reader.ReadBoolean();
			DisableGameFeedOnActivation = reader.ReadBoolean();

			EnableGameFeedOnCompletion = reader.ReadBoolean();
			DisableGameFeedOnCompletion = reader.ReadBoolean();

			reader.ReadList(ShowUIOnActivation);
			reader.ReadList(HideUIOnActivation);

			reader.ReadList(ShowUIOnCompletion);
			reader.ReadList(HideUIOnCompletion);

			reader.ReadList(ActionsOnActivation);

			DisplayInQuestViewer = reader.ReadBoolean();

			IsHiddenQuest = reader.ReadBoolean();
			Preferred = reader.ReadBoolean();
			IsGodQuest = reader.ReadBoolean();
			ManagerActivated = reader.ReadBoolean();

			// The same presence-flag pattern: QuestDetails is created and loaded only when qd is
			// true.
			bool qd = reader.ReadBoolean();
			if (qd)
			{
				QuestDetails = new QuestDetails();
				QuestDetails.Load(reader);
			}

			// The completion reward id read here is overwritten later in Load by a second read,
			// but the read still has to happen so that the position in the stream stays right.
			RewardsToGrantOnActivationId = reader.Read(default(ProtoId));
			RewardsToGrantOnCompletionId = reader.Read(default(ProtoId));

			ShowMeOnActivation = reader.ReadBoolean();
			EndBattleOnActivation = reader.ReadBoolean();

			ParentQuestId = reader.Read(default(ProtoId));

			// When the flag is true the AI battle definition is read through the generic Read with
			// a null default.
			if (reader.ReadBoolean())
			{
				PerformAIBattleOnActivation = reader.Read<AIBattleDefinition>(null);
			}

			AmbientSpawnOnActivationId = reader.Read(default(ProtoId));

			reader.ReadList(ActivationUXLogicNodes);
			reader.ReadList(CompletionUXLogicNodes);
			reader.ReadList(FailureUXLogicNodes);

			if (reader.ReadBoolean())
			{
				PerformPveBattleOnActivation = reader.Read<PveBattleDefinition>(null);
			}

			if (reader.ReadBoolean())
			{
				SuggestGameFeedOnCompletion = reader.Read<SuggestGameFeedDefinition>(null);
			}

			IsSocial = reader.ReadBoolean();

			// The cast does not check the value, so a number with no matching LimitType member is
			// stored as it is.
			Limit = (LimitType)reader.Read7BitEncodedInt32();

			PerformActionDelay = reader.Read(default(FixedPointNumber));
			AnimTriggerToSetOnActivation = reader.ReadNullableString();
			AnimTriggerTargetOnActivation = reader.ReadNullableString();
			AnimBoolToSetOnActivation = reader.ReadNullableString();

			EnableCitizensOnActivation = reader.ReadBoolean();
			DisableCitizensOnActivation = reader.ReadBoolean();

			InstakillTargetOnActivation = reader.ReadNullableString();
			reader.ReadNullable(out DeploymentOnActivation);

			ClearDeckOnActivation = reader.ReadBoolean();
			AutoFillDeckOnActivation = reader.ReadBoolean();
			ShowVersusOnActivation = reader.ReadBoolean();
			TempleSetVisibleOnActivation = reader.ReadBoolean();

			HideDeployZoneOnActivation = reader.ReadBoolean();

			// Unlike most list reads, this one assigns the returned list back to the field.
			SetDeckOnActivation = reader.ReadList(SetDeckOnActivation);

			IsJitftue = reader.ReadBoolean();

			// Loads into the LocalizedString the constructor set, so a quest made with the copy
			// constructor carries q's value into this call.
			SetTipOfTheDayOnActivation.Load(reader);

			AssignFTUEBattleOnActivation = reader.ReadString();

			EnableLongTapOnActivation = reader.ReadBoolean();
			DisableLongTapOnActivation = reader.ReadBoolean();

			PlayMusicOnActivation = reader.ReadList(PlayMusicOnActivation);

			PlaySound = reader.ReadNullableString();

			SetTrophiesAwardedOnActivation = reader.Read7BitEncodedInt32();

			OpenChestOnActivation = reader.ReadBoolean();

			// The stored hash sits between OpenChestOnActivation and SuppressSocialOnStartup and
			// is returned by GetHashCode from now on.
			mHashCode = reader.ReadInt32();

			SuppressSocialOnStartup = reader.ReadBoolean();

			ForcePeriodicUpdate = reader.ReadBoolean();

			GarrisonSpawnOnActivation = reader.ReadString();

			EnableManaRegenOnActivation = reader.ReadBoolean();

			PauseBattleOnActivation = reader.ReadBoolean();
			UnpauseBattleOnActivation = reader.ReadBoolean();

			ShowRaveOnActivation = reader.ReadBoolean();
			HideRaveOnActivation = reader.ReadBoolean();

			ClosePlaceCardOverlay = reader.ReadBoolean();

			JitFTUEBlocker = reader.ReadBoolean();

			ShowTempleCardInfoOnActivation = reader.ReadBoolean();

			RestoreAllNontempleBuildingsOnActivation = reader.ReadBoolean();

			// This second read of RewardsToGrantOnCompletionId is the one that stays, replacing
			// the value read earlier in Load.
			RewardsToGrantOnCompletionId = reader.Read(default(ProtoId));
			ChestToGrantOnCompletionId = reader.Read(default(ProtoId));

			OpenChestDialogOnActivation = reader.ReadBoolean();

			RestoreBuildingProtoOnActivation = reader.Read(default(ProtoId));

			ExitCampaignMenuOnActivation = reader.ReadBoolean();

			ClickButtonOnActivation = reader.ReadString();

			CloseChestDialogOnActivation = reader.ReadBoolean();
			HighlightManaBarOnActivation = reader.ReadBoolean();
			UnhighlightManaBarOnActivation = reader.ReadBoolean();
		}

		/// <summary>
		/// Returns the value loaded from data, or -1 for a quest that has not been loaded, so two
		/// quests carrying the same stored number give the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return mHashCode;
		}
	}
}
