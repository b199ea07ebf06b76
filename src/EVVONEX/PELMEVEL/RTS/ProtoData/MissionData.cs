/*
 * Holds the load-only records that describe quest presentation, dialog and highlight steps, camera
 * moves, quest counters, AI and PvE battles, and feed suggestions, each filled from a binary
 * stream by its Load method. Every Save here writes nothing and only raises a debug assertion, so
 * these records can be read but not written on this side. Each Load reads its fields in one fixed
 * order that must match how the stream was written, and that order is not always the order the
 * fields are declared in. Several timings and ratios are stored as integer hundredths and divided
 * by 100 on load. The battle records read whole lists of AITroopDeployment through ReadList.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class QuestDetails : IStreamSerializable
	{
		public LocalizedString Title = LocalizedString.Uninitialized;
		public LocalizedString Description = LocalizedString.Uninitialized;
		public string QuestGiverImage = String.Empty;
		
		public int Weight;
		public byte ColorR;
		public byte ColorG;
		public byte ColorB;
		
		public string GodShineColor = String.Empty;

#region Serialization
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("QuestDetails can not be serialized on device");   
        }
				
		/// <summary>
		/// Reads the two localized strings and the image name, then Weight as a 7-bit encoded
		/// integer, then the colour as three single raw bytes in R, G, B order, and finally
		/// GodShineColor as a string.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			Title.Load(reader);
			Description.Load(reader);
			QuestGiverImage = reader.ReadString();
			Weight = reader.Read7BitEncodedInt32();
			ColorR = reader.ReadByte();
			ColorG = reader.ReadByte();
			ColorB = reader.ReadByte();
			GodShineColor = reader.ReadString();
		}
#endregion
	}
	
	public sealed class ShowDialogDefinition : IStreamSerializable
	{
		public LocalizedString Title = LocalizedString.Uninitialized;
		public LocalizedString Flavor = LocalizedString.Uninitialized;
		public LocalizedString Action = LocalizedString.Uninitialized;

		public string Image;
        public string OtherImage;
        public string BackerImage;
        public string OtherBackerImage;
        public string VoiceClip;

        public bool Both;

        public FixedPointNumber DarkenPct;
		public bool Fade;
        public bool NoFadeOut;
        public bool Flip;
        public bool ShowGodBG;
        public bool ShowRaveLogin;
        public bool NoCloseAnim;
        public bool DismissWhenQuestCompletes;
                
        public LocalizedString Button = LocalizedString.Uninitialized;
        public string ButtonClickSound = "ui_button_close";

		public string Anim = String.Empty;
		
		public DialogLocations ImagePosition = DialogLocations.CenterLeft;
		public DialogLocations OtherImagePosition = DialogLocations.Center;
		
		public string WaitForDialog = String.Empty;
		
		public float Delay = 1.0f;
		public float AnimationInTime = 0.25f;
		public float AnimationOutTime = 0.25f;
		
		public DialogLocations Location = DialogLocations.BottomRight;
		public DialogLocations AnimateFrom = DialogLocations.TopCenter;
		public DialogLocations AnimateOutTo = DialogLocations.BottomCenter;
		
		public MessageType QuestType = MessageType.Toaster;
		
		public bool TouchToDismiss = true;
		
        #region Serialization
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("ShowDialogDefinition can not be serialized on device");   
        }
				
		/// <summary>
		/// The stream order differs from the declaration order: BackerImage comes before
		/// OtherImage, and the flags after DarkenPct follow the stream. Moving any read shifts
		/// every later field onto the wrong bytes.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			Title.Load(reader);
			Flavor.Load(reader);
			Action.Load(reader);

			// The image and voice fields are read with ReadId, while WaitForDialog,
			// ButtonClickSound and Anim are read with ReadString.
			Image = reader.ReadId();
            BackerImage = reader.ReadId();
            OtherImage = reader.ReadId();
            OtherBackerImage = reader.ReadId();
            VoiceClip = reader.ReadId();

            Both = reader.ReadBoolean();
            // The stored integer is cast straight to the enum with no range check, so the written
            // numbers must follow the DialogLocations numbering.
            ImagePosition = (DialogLocations)reader.Read7BitEncodedInt32();
			OtherImagePosition = (DialogLocations)reader.Read7BitEncodedInt32();

            Button.Load(reader);
			WaitForDialog = reader.ReadString();

			// These are stored as hundredths, so a stored 150 gives a Delay of 1.5f and a stored
			// 25 gives 0.25f. The field initializers only hold until Load overwrites them.
			Delay = reader.Read7BitEncodedInt32() / 100.0f;
			AnimationInTime = reader.Read7BitEncodedInt32() / 100.0f;
			AnimationOutTime = reader.Read7BitEncodedInt32() / 100.0f;
			
			Location = (DialogLocations)reader.Read7BitEncodedInt32();
			AnimateFrom = (DialogLocations)reader.Read7BitEncodedInt32();
			AnimateOutTo = (DialogLocations)reader.Read7BitEncodedInt32();
			
			QuestType = (MessageType)reader.Read7BitEncodedInt32();
			
			TouchToDismiss = reader.ReadBoolean();

            // Unlike the other scaled values, DarkenPct is read as a FixedPointNumber through the
            // generic Read rather than as hundredths.
            DarkenPct = reader.Read<FixedPointNumber>();

			Fade = reader.ReadBoolean();
            DismissWhenQuestCompletes = reader.ReadBoolean();
			ButtonClickSound = reader.ReadString();
            ShowGodBG = reader.ReadBoolean();
            Flip = reader.ReadBoolean();
            ShowRaveLogin = reader.ReadBoolean();
            Anim = reader.ReadString();
            NoCloseAnim = reader.ReadBoolean();
            NoFadeOut = reader.ReadBoolean();
		}
		#endregion
	}
	
	public sealed class HighlightItemDefinition : IStreamSerializable
	{
		public string TargetName;
		public float DarkenValue;
		public string WaitForDialog = String.Empty;
		public string SelectedObject = String.Empty;
		public float Delay = 1.0f;

        #region Serialization
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("HighlightItemDefinition can not be serialized on device");   
        }
				
		public void Load(BinaryReader reader)
		{
			TargetName = reader.ReadString();
			// DarkenValue uses the same hundredths scaling, so a stored 40 becomes 0.4f.
			DarkenValue = reader.Read7BitEncodedInt32() / 100.0f;
			WaitForDialog = reader.ReadString();
			SelectedObject = reader.ReadString();
			Delay = reader.Read7BitEncodedInt32() / 100.0f;
		}
		#endregion
	}
	
	public sealed class CameraMoveDefinition : IStreamSerializable
	{
		public string TargetName;
		public int TargetX;
		public int TargetY;
		public float DesiredZoom;
		public bool ZoomIn;
		public bool ZoomOut;
		public float MoveTime;
		public float Delay;
		public float XPercent = 0.5f;
		public float YPercent = 0.5f;

        #region Serialization
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("CameraMoveDefinition can not be serialized on device");   
        }
				
		/// <summary>
		/// The zoom, move time, delay and screen ratios are all stored as hundredths, so a stored
		/// 50 for XPercent reproduces its 0.5f default. TargetX and TargetY are read as plain
		/// integers, followed by the two zoom flags.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			TargetName = reader.ReadString();
			DesiredZoom = reader.Read7BitEncodedInt32() / 100.0f;
			MoveTime = reader.Read7BitEncodedInt32() / 100.0f;
			Delay = reader.Read7BitEncodedInt32() / 100.0f;
			XPercent = reader.Read7BitEncodedInt32() / 100.0f;
			YPercent = reader.Read7BitEncodedInt32() / 100.0f;
			TargetX = reader.Read7BitEncodedInt32();
			TargetY = reader.Read7BitEncodedInt32();
			ZoomIn = reader.ReadBoolean();
			ZoomOut = reader.ReadBoolean();
		}
		#endregion
	}
	
	public sealed class ProtoQuestCounter : IStreamSerializable
	{
		public EventDescription EventDesc = new EventDescription();
		public string Name;
		public LocalizedString Description = LocalizedString.Uninitialized;
		public int TargetValue;
		public string Image;
		public bool UseTotal;

#region Serialization
		public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("ProtoQuestCounter can not be serialized on device");   
        }
		
		public void Load(BinaryReader reader)
		{
			// In the stream, Name comes first and the counter's EventDescription follows UseTotal.
			// EventDesc.Load is given null as its first argument.
			Name = reader.ReadString();
			Description.Load(reader);
			Image = reader.ReadString();
			UseTotal = reader.ReadBoolean();
			EventDesc.Load(null, reader);
			TargetValue = reader.Read7BitEncodedInt32();
		}
#endregion
	}
	

	// Defines a token PC deployment for the AI
	public sealed class AITroopDeployment : IStreamSerializable
	{
		public ProtoId CardId;
		public Vec2i16 DeployLocation;
		/// <summary>
		/// Stars starts at 1 and CacheOnly at false, but Load overwrites both from the stream.
		/// </summary>
		public int     Stars = 1;
		public bool    CacheOnly = false;


#region Serialization
		public void Save( BinaryWriter writer)
		{
			BFDebug.Assert( "AITroopDeployment can not be serialized on device");   
		}
		
		public void Load(BinaryReader reader)
		{
			CardId         = reader.Read<ProtoId>();
			DeployLocation = reader.Read<Vec2i16>();
			Stars          = reader.Read7BitEncodedInt32();
			CacheOnly      = reader.ReadBoolean();
		}
#endregion
	}


	// Defines a battle conducted by the AI
	public sealed class AIBattleDefinition : IStreamSerializable
	{
		public string                                 Name;
		public List<AITroopDeployment>                Deployments  = new List<AITroopDeployment>();
		public List<ProtoId>                          CachedCards  = new List<ProtoId>();
		public bool                                   Deploy       = true;


#region Serialization
		public void Save( BinaryWriter writer)
		{
			BFDebug.Assert( "AIBattleDefinition can not be serialized on device");   
		}
		
		public void Load(BinaryReader reader)
		{
			// Each list field is replaced by the list that ReadList returns, with null passed as
			// its argument.
			Name        = reader.ReadString();
			Deployments = reader.ReadList<AITroopDeployment>(null);
			CachedCards = reader.ReadList<ProtoId>(null);
		}
#endregion
	}

	public sealed class PveBattleDefinition : IStreamSerializable
	{
		public string                                Name;
		public List<AITroopDeployment>               BattleArmy   = new List<AITroopDeployment>();
		public List<AITroopDeployment>               Deployments  = new List<AITroopDeployment>();
		
#region Serialization
		public void Save(BinaryWriter writer)
		{
			BFDebug.Assert("PveBattleDefinition can not be serialized on device");
		}
		
		public void Load(BinaryReader reader)
		{
			// BattleArmy precedes Deployments in the stream. Each list is replaced by the one
			// ReadList returns.
			Name        = reader.ReadString();
			BattleArmy   = reader.ReadList<AITroopDeployment>(null);
			Deployments  = reader.ReadList<AITroopDeployment>(null);
		}
#endregion
	}


	/// <summary>
	/// Describes the suggested feed.
	/// </summary>
	public sealed class SuggestGameFeedDefinition : IStreamSerializable
	{
		public ProtoFeedType FeedType;
		public LocalizedString Prompt = LocalizedString.Uninitialized;
		public LocalizedString ActionText = LocalizedString.Uninitialized;

#region Serialization
		public void Save(BinaryWriter writer)
		{
			BFDebug.Assert("SuggestGameFeedDefinition can not be serialized on device");
		}

		public void Load(BinaryReader reader)
		{
			// FeedType is read as a proto reference through ReadProtoRef, ahead of the two
			// localized strings.
			FeedType = reader.ReadProtoRef<ProtoFeedType>();
			Prompt.Load(reader);
			ActionText.Load(reader);
		}
#endregion
	}
	
}
