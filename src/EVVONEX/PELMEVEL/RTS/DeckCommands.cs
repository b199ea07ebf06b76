using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
  /// <summary>
  /// Puts a card into the battle deck. The slot is saved and loaded, but the checks and the
  /// execution use only the card id.
  /// </summary>
  public sealed class PutCardInDeckCommand : BuilderUserCommand
  {
    public const string cErrorCardSocketedInBuilding = "Card currently socketed in building";

    private const ushort cVersion = 1;

    private ProtoId mCardId = ProtoId.Null;

    private int mSlot = -1;

    public PutCardInDeckCommand() { }

    public PutCardInDeckCommand(ProtoId cardId,
      int slot)
    {
      mCardId = cardId;
      mSlot = slot;
    }

    public ProtoId CardId { get { return mCardId; } set { mCardId = value; } }

    public int Slot { get { return mSlot; } set { mSlot = value; } }

    /// <summary>
    /// Implement this in subclasses to check that the requirements for a certain command
    /// are satisfied.
    /// </summary>
    protected override bool BuilderRequirementsMet(
      RTSBuilderSim builderSim,
      List<string> errors = null,
      List<string> requirementErrors = null)
    {
      bool orSuccessful = true;
      string error = null;
      // CanPutCardInDeck fills in the error text, so the message comes from the sim and is not
      // fixed here.
      if (!builderSim.CanPutCardInDeck(CardId, ref error))
      {
        // ConditionallyAdd is called on errors even though it defaults to null, so it has to cope
        // with a null list.
        errors.ConditionallyAdd(error, true);
        orSuccessful = false;
      }
      return orSuccessful;
    }

    /// <summary>
    /// Implement this in subclasses to actually manipulate the sim.
    /// </summary>
    protected override void BuilderExecute(RTSBuilderSim builderSim)
    {
      builderSim.PutCardInDeck(CardId);
    }

    /// <summary>
    /// Save this command to a replay file.
    /// </summary>
    public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
    {
      // Write base class data 
      base.Save(registry, writer);
      // Write verison number
      writer.Write(cVersion);
      // The slot is written before the card id, and Load reads them in that same order; changing
      // one side alone shifts every later byte of the replay.
      writer.Write7BitEncodedInt32(Slot);
      writer.Write(mCardId);
    }

    /// <summary>
    /// Load this command from a replay file.
    /// </summary>
    public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
    {
      // Read base class data
      base.Load(registry, reader);
      // Read verison number
      ushort version = reader.ReadVersion(cVersion);
      // Fields are read only for version 1 or later. Older data leaves the slot at -1 and the card
      // at ProtoId.Null.
      if (version >= 1)
      {
        mSlot = reader.Read7BitEncodedInt32();
        mCardId = reader.Read<ProtoId>();
      }
    }
  }

  /// <summary>
  /// Adds a consumable card to the deck. The slot and the id are saved, but executing it only
  /// reassigns the army's battle abilities from the card manager.
  /// </summary>
  public sealed class AddConsumableToDeckCommand : BuilderUserCommand
  {
    public const string cErrorCardInDeck = "Card is in battle deck";
    public const string cErrorCardAlreadySocketed = "Building already has card socketed";

    private const ushort cVersion = 1;

    private ProtoId mCardId = ProtoId.Null;

    private int mSlot = -1;

    public AddConsumableToDeckCommand() { }

    public AddConsumableToDeckCommand(ProtoId cardId,
      int slot)
    {
      mCardId = cardId;
      mSlot = slot;
    }

    public ProtoId CardId { get { return mCardId; } set { mCardId = value; } }

    public int Slot { get { return mSlot; } set { mSlot = value; } }

    /// <summary>
    /// Implement this in subclasses to check that the requirements for a certain command
    /// are satisfied.
    /// </summary>
    protected override bool BuilderRequirementsMet(
      RTSBuilderSim builderSim,
      List<string> errors = null,
      List<string> requirementErrors = null)
    {
      // Check the card is valid
      bool orCanPerformCommand = true;
      // The only requirement is that the card manager knows the id; the deck state and the slot
      // are not checked here.
      if (builderSim.CardManager.GetInstance(mCardId) == null)
      {
        errors.ConditionallyAdd("Invalid card id.", true);
        orCanPerformCommand = false;
      }
      return orCanPerformCommand;
    }

    /// <summary>
    /// Implement this in subclasses to actually manipulate the sim.
    /// </summary>
    protected override void BuilderExecute(RTSBuilderSim builderSim)
    {
      // Check the card is valid
      if (builderSim.CardManager.GetInstance(mCardId) == null)
      {
        // Execute checks the same condition again, because a replayed command may run against a
        // sim where the card no longer resolves.
        BFDebug.Assert("Failed to get card");
      }
      else
      {
        // Battle abilities are rebuilt from the whole card manager, not from this one card.
        builderSim.Army.AssignBattleAbilities(builderSim.CardManager);
      }
    }

    /// <summary>
    /// Save this command to a replay file.
    /// </summary>
    public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
    {
      // Write base class data 
      base.Save(registry, writer);
      // Write verison number
      writer.Write(cVersion);
      // The field order, slot then card id, must match Load.
      writer.Write7BitEncodedInt32(Slot);
      writer.Write(mCardId);
    }

    /// <summary>
    /// Load this command from a replay file.
    /// </summary>
    public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
    {
      // Read base class data
      base.Load(registry, reader);
      // Read verison number
      ushort version = reader.ReadVersion(cVersion);
      // Data older than version 1 keeps the defaults: slot -1 and ProtoId.Null.
      if (version >= 1)
      {
        mSlot = reader.Read7BitEncodedInt32();
        mCardId = reader.Read<ProtoId>();
      }
    }
  }

  /// <summary>
  /// Its checks, execution and replay layout are the same as AddConsumableToDeckCommand. The two
  /// differ only by type, which is what the replay records.
  /// </summary>
  public sealed class SwapConsumableIntoDeckCommand : BuilderUserCommand
  {
    public const string cErrorCardInDeck = "Card is in battle deck";
    public const string cErrorCardAlreadySocketed = "Building already has card socketed";

    private const ushort cVersion = 1;

    private ProtoId mCardId = ProtoId.Null;

    private int mSlot = -1;

    public SwapConsumableIntoDeckCommand() { }

    public SwapConsumableIntoDeckCommand(ProtoId cardId,
      int slot)
    {
      mCardId = cardId;
      mSlot = slot;
    }

    public ProtoId CardId { get { return mCardId; } set { mCardId = value; } }

    public int Slot { get { return mSlot; } set { mSlot = value; } }

    /// <summary>
    /// Implement this in subclasses to check that the requirements for a certain command
    /// are satisfied.
    /// </summary>
    protected override bool BuilderRequirementsMet(
      RTSBuilderSim builderSim,
      List<string> errors = null,
      List<string> requirementErrors = null)
    {
      // Check the card is valid
      bool orCanPerformCommand = true;
      // The card is only checked for being known to the card manager, not for where it currently
      // sits.
      if (builderSim.CardManager.GetInstance(mCardId) == null)
      {
        errors.ConditionallyAdd("Invalid card id.", true);
        orCanPerformCommand = false;
      }
      return orCanPerformCommand;
    }

    /// <summary>
    /// Implement this in subclasses to actually manipulate the sim.
    /// </summary>
    protected override void BuilderExecute(RTSBuilderSim builderSim)
    {
      // Check the card is valid
      if (builderSim.CardManager.GetInstance(mCardId) == null)
      {
        // The id is checked again at execution because replays skip the live requirement pass.
        BFDebug.Assert("Failed to get card");
      }
      else
      {
        // Every battle ability is reassigned from the current card manager state.
        builderSim.Army.AssignBattleAbilities(builderSim.CardManager);
      }
    }

    /// <summary>
    /// Save this command to a replay file.
    /// </summary>
    public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
    {
      // Write base class data 
      base.Save(registry, writer);
      // Write verison number
      writer.Write(cVersion);
      // The slot is written first, then the card id; Load depends on this order.
      writer.Write7BitEncodedInt32(Slot);
      writer.Write(mCardId);
    }

    /// <summary>
    /// Load this command from a replay file.
    /// </summary>
    public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
    {
      // Read base class data
      base.Load(registry, reader);
      // Read verison number
      ushort version = reader.ReadVersion(cVersion);
      if (version >= 1)
      {
        mSlot = reader.Read7BitEncodedInt32();
        mCardId = reader.Read<ProtoId>();
      }
    }
  }

  /// <summary>
  /// Removes a card from the battle deck, found by its id. The slot is carried in the replay but
  /// not used for the removal.
  /// </summary>
  public sealed class RemoveCardFromDeckCommand : BuilderUserCommand
  {
    public const string cErrorCardNotInDeck = "Card is not in deck";

    private const ushort cVersion = 1;

    private ProtoId mCardId = ProtoId.Null;

    private int mSlot = -1;

    public RemoveCardFromDeckCommand() { }

    public RemoveCardFromDeckCommand(ProtoId cardId,
      int slot)
    {
      mCardId = cardId;
      mSlot = slot;
    }

    public ProtoId CardId { get { return mCardId; } set { mCardId = value; } }

    public int Slot { get { return mSlot; } set { mSlot = value; } }

    /// <summary>
    /// Implement this in subclasses to check that the requirements for a certain command
    /// are satisfied.
    /// </summary>
    protected override bool BuilderRequirementsMet(
      RTSBuilderSim builderSim,
      List<string> errors = null,
      List<string> requirementErrors = null)
    {
      bool okPerformCommand = true;
      // The card has to be in BattleDeck already, so removing a card that is missing or already
      // removed fails the check.
      if (!builderSim.Army.BattleDeck.Contains(mCardId))
      {
        errors.ConditionallyAdd("Card not in deck, cannot remove", true);
        okPerformCommand = false;
      }
      return okPerformCommand;
    }

    /// <summary>
    /// Implement this in subclasses to actually manipulate the sim.
    /// </summary>
    protected override void BuilderExecute(RTSBuilderSim builderSim)
    {
      // The removal goes through the builder sim, not straight through Army.BattleDeck.
      builderSim.RemoveCardFromDeck(mCardId);
    }

    /// <summary>
    /// Save this command to a replay file.
    /// </summary>
    public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
    {
      // Write base class data 
      base.Save(registry, writer);
      // Write verison number
      writer.Write(cVersion);
      // The layout matches the other deck commands: version, then slot, then card id.
      writer.Write7BitEncodedInt32(Slot);
      writer.Write(mCardId);
    }

    /// <summary>
    /// Load this command from a replay file.
    /// </summary>
    public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
    {
      // Read base class data
      base.Load(registry, reader);
      // Read verison number
      ushort version = reader.ReadVersion(cVersion);
      // Data older than version 1 leaves mSlot at -1 and mCardId at ProtoId.Null.
      if (version >= 1)
      {
        mSlot = reader.Read7BitEncodedInt32();
        mCardId = reader.Read<ProtoId>();
      }
    }
  }
}
