using System;

using System.Collections.Generic;

using EVVONEX;

using EVVONEX.PELMEVEL.RTS;

using EVVONEX.PELMEVEL.RTS.ProtoData;

using EVVONEX.Server;


using EVVONEX.Session;

using Anvil = EVVONEX.Anvil;
using ProtoData = EVVONEX.PELMEVEL.RTS.ProtoData;




using EVVONEX.UX.RTS;



using EVVONEX.Core;

using EVVONEX.Core.Localization;

using EVVONEX.Core.Math;







/// <summary>
/// Client-side owner of the player's guild state. It holds the parsed guild, the local player's
/// member entry, the guild chat and the summary caches, and it turns server responses into UI
/// updates.
/// </summary>
public class GuildManagerUX 

{

    // singleton

    static GuildManagerUX _instance = null;

    /// <summary>
    /// Created lazily on first access. There is no lock, so first access is expected from a single
    /// thread.
    /// </summary>
    public static GuildManagerUX Instance

    {

        get

        {

            if( _instance == null )

            {

                _instance = new GuildManagerUX();

            }

            return _instance;

        }

    }

    

    public static void Initialize( RTSSession session )

    {

        

    }



    /// <summary>
    /// Drops only the static reference. The next Instance access builds a fresh manager with empty
    /// caches and no guild.
    /// </summary>
    public void Kill()

    {

        _instance = null;

    }



    /// <summary>
    /// Entries are added by GetGuildSummaryInfo and GetPlayerSummaryInfo and are never removed
    /// here, so cached summaries stay until Kill.
    /// </summary>
    public Dictionary<long, GuildSummaryInfo> GuildInfoCache = new Dictionary<long, GuildSummaryInfo>();

    // maybe move this to a more general UserInfoCache when that is built

    public Dictionary<long, UserInfo> UserInfoCache = new Dictionary<long, UserInfo>();



    #region Power Game On Next Login



    /// <summary>
    /// Set once the first guild load has finished, whether it succeeded, failed, or was skipped
    /// because the player has no guild. Create, join and option changes also set it.
    /// </summary>
    public bool InitialDone = false;



    // guild stuff

    public Guild CurrentGuild = null;



    /// <summary>
    /// Earliest time Update may poll the server again. It is set from RequestGuildUpdateInterval
    /// after each load.
    /// </summary>
    DateTime mTimeNextCheck;



    /// <summary>
    /// The local player's entry in CurrentGuild.GuildMembers. It is assigned only while parsing a
    /// member list that contains the session's own id, and it is cleared on leave.
    /// </summary>
    public Guild.GuildMember Player;



    public ChatManagerUX GuildChatManagerInstance;



        #region Public Methods that retrieve stuff



        public void InitialGetGuild()

        {

            // Loads only with a live session id and a player the sim marks as having a guild.
            // Otherwise there is nothing to load, so the initial step is marked done at once.
            if (!string.IsNullOrEmpty(Anvil.Anvil.Session.SessionID) &&

                Anvil.Anvil.Session.Sim != null && Anvil.Anvil.Session.Sim.Player != null && Anvil.Anvil.Session.Sim.Player.HasGuild ) 

            {

                Anvil.Anvil.Session.LoadPlayerGuild(SetupGuild);

            }

            else

            {

                InitialDone = true;

            }

        }



        public void SetupGuild( Response res )

        {

            if (res == null)

                return;

            

            // The next poll time is scheduled before the error check, so a failed load still waits
            // a full interval before retrying.
            mTimeNextCheck = Anvil.Anvil.BuilderSim.Now + System.TimeSpan.FromSeconds(ProtoData.RTSData.ProtoGlobals.RequestGuildUpdateInterval);

            // Re-arms polling. Update clears this flag when it fires a load, so Update never
            // starts a second load before this callback runs.
            CountingDownToGetLatestGuildData = true;



            if ( res.IsError ) {

                InitialDone = true;

                return ;

            }



            // The guild is null when the data is empty or any required field fails, and
            // CurrentGuild is overwritten with that null.
            Guild guild = ProcessGuildData((Dictionary<string, object>)res.JSONObject);

            CurrentGuild = guild;

            if ( CurrentGuild != null ) {

                UpdateGuildInvites();

                // Chat is created only once here. Later polls keep the existing chat even if the
                // channel or language has changed.
                if (GuildChatManagerInstance == null)

                {

                    GuildChatManagerInstance = new ChatManagerUX()

                    {

                        IsGuildChat = true,

                        _chatChannel = (int)CurrentGuild.Channel,

                        _language = CurrentGuild.Lang

                    };

                }

            }

            InitialDone = true;

            // The overlay shows the player's name, which can depend on guild data, so it is
            // refreshed after every load.
            BuilderOverlay overlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();

            if ( overlay != null )

                overlay.UpdatePlayerName();

        }



        /// <summary>
        /// Builds a Guild from the server dictionary. It returns null for null or empty input, or
        /// when any required field, the member list or any invite fails to parse.
        /// </summary>
        public Guild ProcessGuildData( Dictionary<string, object> data )

        {

            // Rejecting an empty dictionary here keeps the required-field checks from running on
            // nothing.
            if (data == null || data.Count < 1)

                return null;



            // Defaults that remain when an optional field is absent: -1 for ids and timestamps,
            // true for open.
            long gid = -1;



            bool isOpen = true;

            string name = string.Empty;

            string motto = string.Empty;

            string motd = string.Empty;

            string lang = string.Empty;

            string country = string.Empty;

            long chan = -1;

            long gmbfid = -1;

            long createdts = -1;

            long updatedts = -1;

            // These three are never read from the data, so every parsed guild gets -1, 0 and 0 for
            // them.
            long periodTimestamp = -1;

            int ptsTotal = 0;

            int ptsPeriod = 0;



            // list of members for the guild (excluding GM)

            var members = new List<Guild.GuildMember>();

            // list of people invited to the guild, that have not responded

            var invites = new List<Guild.GuildInvite>();

            // flag if all parsing was well

            bool parsedWell = false;



            // Each Attempt call returns true on success. The negation plus |= makes parsedWell a
            // sticky failure flag: one missing required field, say "motto", turns it true, and the
            // guild is then discarded. Despite the name, true means failure.
            parsedWell |= !UIHelpers.AttemptToGetLongFromDictionary( data, "gid", ref gid, true );

            parsedWell |= !UIHelpers.AttemptToGetBoolFromDictionary( data, "open", ref isOpen, true );

            parsedWell |= !UIHelpers.AttemptToGetStringFromDictionary( data, "name", ref name, true );

            parsedWell |= !UIHelpers.AttemptToGetStringFromDictionary( data, "motto", ref motto, true );

            parsedWell |= !UIHelpers.AttemptToGetStringFromDictionary( data, "motd", ref motd, true );

            parsedWell |= !UIHelpers.AttemptToGetStringFromDictionary( data, "lang", ref lang, true );

            parsedWell |= !UIHelpers.AttemptToGetStringFromDictionary( data, "cc", ref country, true );

            // Channel and master are optional. When they are absent, the guild keeps -1 for both.
            UIHelpers.AttemptToGetLongFromDictionary( data, "chan", ref chan, false );

            parsedWell |= !UIHelpers.AttemptToGetLongFromDictionary( data, "created", ref createdts, true );

            parsedWell |= !UIHelpers.AttemptToGetLongFromDictionary( data, "updated", ref updatedts, true );

            UIHelpers.AttemptToGetLongFromDictionary( data, "master", ref gmbfid, false );



            // The "social" block maps member or invitee ids, as strings, to profile data. Members
            // and invites look themselves up in it by id.
            Dictionary<string, object> userInfoCache = null;

            // fetches social data from dictionary

            UIHelpers.AttemptToGetDictionaryFromDictionary(data, "social", ref userInfoCache, false);



            Dictionary<string, object> tempMemberHolder = null;

            // A missing "members" block counts as a failure, not as an empty guild.
            parsedWell |= !UIHelpers.AttemptToGetDictionaryFromDictionary( data, "members", ref tempMemberHolder, true );

            // Members are parsed only if every required field so far succeeded. Otherwise the
            // result will be null anyway.
            if (!parsedWell && tempMemberHolder != null ) {

                foreach (var kvp in tempMemberHolder) {

                    // The cast throws if a value is not a dictionary. A null value passes the cast
                    // and is skipped below.
                    Dictionary<string, object> holderForSingleMember = (Dictionary<string, object>)kvp.Value;

                    if (holderForSingleMember == null)

                        continue;

                    // Defaults that remain if "join" or "rank" is absent: Member rank and a -1
                    // join time.
                    var member = new Guild.GuildMember();

                    member.BFID = -1;

                    member.GID = gid;

                    // set the time that the guild members joined

                    member.JoinedTimestamp = -1;

                    member.GuildRank = Guild.MemberType.Member;

                    member.GuildName = name;

                    // Keys must be numeric ids. A non-numeric key skips that member without
                    // marking the guild as failed.
                    if (!long.TryParse(kvp.Key, out member.BFID))

                        continue;

                    // this attempts to retrieve the time that the guild members joined from dictionary

                    UIHelpers.AttemptToGetLongFromDictionary(holderForSingleMember, "join", ref member.JoinedTimestamp, false);

                    UIHelpers.AttemptToGetEnumFromDictionary( holderForSingleMember, "rank", ref member.GuildRank, false );



                    // ok.....this sucks.  Conflicting types based on the stuff

                    // they are going to send with  a given info request.

                    if (userInfoCache != null) {

                        Dictionary<string, object> tempMemberInfoHolder = null;

                        // Social data is keyed by the id's decimal string, so the parsed id is
                        // turned back into text for the lookup.
                        UIHelpers.AttemptToGetDictionaryFromDictionary(userInfoCache, member.BFID.ToString(), ref tempMemberInfoHolder, false);

                        if (tempMemberInfoHolder != null) {

                            UserInfo bfei = UserInfo.CreateFrom( tempMemberInfoHolder );

                            member.SetInfoFields( bfei );

                        }

                    }



                    members.Add(member);



                    // Player is updated only when the session's own id appears. If it does not
                    // appear, the previous value is kept.
                    if (member.BFID == EVVONEX.Anvil.Anvil.Session.BFID)

                        Player = member;

                }

            }



            Dictionary<string, object> tempInviteHolder = null;

            UIHelpers.AttemptToGetDictionaryFromDictionary( data, "invites", ref tempInviteHolder, false );

            

            if (tempInviteHolder != null) {

                foreach (var kvp in tempInviteHolder) {

                    long temptoBFID = -1;



                    // Unlike members, a bad invite key fails the whole guild.
                    if (!long.TryParse(kvp.Key, out temptoBFID)) {

                        parsedWell |= true;

                        continue;

                    }



                    Dictionary<string, object> singleInviteHolder = (Dictionary<string, object>)kvp.Value;



                    // A null invite entry also fails the whole guild.
                    if (singleInviteHolder == null) {

                        parsedWell |= true;

                        continue;

                    }



                    var invite = new Guild.GuildInvite()

                    {

                        ToBFID = temptoBFID

                    };



                    // fromBfid is required. Once it is missing, this invite and every later one
                    // are left out, and the guild itself becomes null.
                    parsedWell |= !UIHelpers.AttemptToGetLongFromDictionary(singleInviteHolder, "fromBfid", ref invite.FromBFID, true);

                    // this may be empty because we have social data already

                    UIHelpers.AttemptToGetStringFromDictionary(singleInviteHolder, "fromName", ref invite.FromName, false);





                    // Because the flag is sticky, invites are added only while all parsing so far
                    // has succeeded.
                    if (!parsedWell) {

                        invites.Add(invite);

                    }



                    // get the data about this user that we parsed above

                    if (userInfoCache != null) {

                        Dictionary<string, object> tempInfoHolder = null;

                        UIHelpers.AttemptToGetDictionaryFromDictionary(userInfoCache, invite.ToBFID.ToString(), ref tempInfoHolder, false);

                        // may be non existant, shouldn't be error

                        if (tempInfoHolder != null) {

                            // these should be initialized to sane values

                            invite.ToName = "User_" + invite.ToBFID;

                            // -1 marks an unknown level until social data or
                            // GuildInviteUpdateResponse fills it in.
                            invite.ToLevel = -1;



                            // get the info for the invitee from the sim

                            // may be empty, should not be error

                            UIHelpers.AttemptToGetStringFromDictionary(tempInfoHolder, "name", ref invite.ToName, false);

                            UIHelpers.AttemptToGetIntFromDictionary(tempInfoHolder, "level", ref invite.ToLevel, false);

                        }

                    }

                }

            }



            // The guild is returned only if no required field, member block or invite failed.
            // Otherwise the caller gets null.
            if (!parsedWell) {

                var guild = new Guild()

                {

                    GID = gid,

                    Open = isOpen,

                    Name = name,

                    Motto = motto,

                    MOTD = motd,

                    Lang = lang,

                    CC = country,

                    Channel = chan,

                    GuildmasterBFID = gmbfid,

                    CreatedTimestamp = createdts,

                    UpdatedTimestamp = updatedts,

                    PeriodTimestamp = periodTimestamp,

                    Points_total = ptsTotal,

                    Points_period = ptsPeriod,

                    GuildMembers = members,

                    GuildInvites = invites ?? new List<Guild.GuildInvite>(),

                    // sets the total amount of members within the guild

                    TotalMembers = members.Count

                };



                return guild;

            }



            return null;

        }

        #endregion



    // timers

    public bool CountingDownToGetLatestGuildData = false;



    /// <summary>
    /// Called every frame. It polls the guild only when asked, when the player has a guild, when
    /// the interval has passed and when no Update-started load is pending. Chat is always ticked.
    /// </summary>
    public void Update( bool updateGuild = false )

    {

        if ( updateGuild && Anvil.Anvil.Session.Sim != null &&

            Anvil.Anvil.Session.Sim.Player != null && 

            Anvil.Anvil.Session.Sim.Player.HasGuild && 

            mTimeNextCheck < Anvil.Anvil.Session.Now && CountingDownToGetLatestGuildData) 

        {

            // SetupGuild reschedules the next poll and re-arms the flag when the load answers.
            Anvil.Anvil.Session.LoadPlayerGuild( SetupGuild );

            CountingDownToGetLatestGuildData = false;

        }

        if ( GuildChatManagerInstance != null )

        {

            GuildChatManagerInstance.Update();

        }



    }



    /// <summary>
    /// Forces a guild load now, ignoring the poll timer.
    /// </summary>
    public void InitiatePoll()

    {

        // Polling will happen via an Update loop using the session

        if (Anvil.Anvil.Session.Sim != null &&

            Anvil.Anvil.Session.Sim.Player != null &&

            Anvil.Anvil.Session.Sim.Player.HasGuild )

        {

            Anvil.Anvil.Session.LoadPlayerGuild( SetupGuild );

        }

    }



    #endregion



    /// <summary>
    /// Applies the guild dictionary returned by create. A new chat is built unconditionally, and
    /// this expects CurrentGuild to be non-null.
    /// </summary>
    public void NewlyCreatedGuild( Dictionary<string, object> currentGuild )

    {

        CurrentGuild = ProcessGuildData( currentGuild );

        // Invitee summaries are fetched asynchronously. The invites are marked ready once
        // GuildInviteUpdateResponse runs.
        UpdateGuildInvites();

        GuildChatManagerInstance = new ChatManagerUX()

        {

            IsGuildChat = true,

            _chatChannel = (int)CurrentGuild.Channel,

            _language = CurrentGuild.Lang

        };



        InitialDone = true;

        UIManager.Instance.PopDialog<NewGuildDialog>();

        UIManager.Instance.HideConnectingPopup();

        UIManager.Instance.PushDialog<GuildJoinedDialog>(CurrentGuild);

        // Raises GuildChanged so open screens rebuild. CreateGuild raises it again after this
        // returns.
        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildChanged );

    }



    /// <summary>
    /// Requests profile data for every pending invitee. With no invites the list passed on is
    /// empty.
    /// </summary>
    public void UpdateGuildInvites()

    {

        if ( CurrentGuild == null )

            return;

        var inviteeIds = new List<long>();

        for( int i = 0; i < CurrentGuild.GuildInvites.Count; ++i )

            inviteeIds.Add( CurrentGuild.GuildInvites[i].ToBFID );

        PlayerInfoManagerUX.Instance.GetNeededPlayerInfo( inviteeIds, GuildInviteUpdateResponse );

    }

    /// <summary>
    /// Copies name, trophies and level onto every invite whose target matches, and marks it ready.
    /// A null entry asserts and is skipped.
    /// </summary>
    public void GuildInviteUpdateResponse( List<UserInfo> users )

    {

        if ( CurrentGuild == null )

            return ;

        if ( users == null )

            return ;



        for ( int i = 0; i < users.Count; ++i )

        {

            UserInfo userInfo = users[i];



            if ( userInfo == null ) {

                BFDebug.Assert("GuildInviteUpdateResponse - received null UserInfo from GetNeededPlayerInfo");

                continue;

            }



            // Every matching invite is updated, not just the first, so duplicate invites stay
            // consistent.
            for ( int j = 0; j < CurrentGuild.GuildInvites.Count; ++j )

            {

                Guild.GuildInvite guildInvite = CurrentGuild.GuildInvites[j];

                if ( guildInvite.ToBFID == userInfo.BFID )

                {

                    guildInvite.ToName = userInfo.Name;

                    guildInvite.ToTrophies = userInfo.Trophies;

                    guildInvite.ToLevel = userInfo.Level;

                    guildInvite.ready = true;

                }

            }

        }

    }



    /// <summary>
    /// Linear scan of the current roster. It returns false when there is no guild.
    /// </summary>
    public bool IsUserInGuild( long bfid )

    {

        if (CurrentGuild != null && CurrentGuild.GuildMembers != null) {

            for (int i = 0; i < CurrentGuild.GuildMembers.Count; ++i) {

                Guild.GuildMember curMember = CurrentGuild.GuildMembers[i];

                if (curMember != null && curMember.BFID == bfid)

                    return true;

            }

        }



        return false;

    }



    /// <summary>
    /// Returns None when the id is not in the roster or there is no guild.
    /// </summary>
    public Guild.MemberType GetGuildMemberRank( long bfid )

    {

        if (CurrentGuild != null && CurrentGuild.GuildMembers != null) {

            for (int i = 0; i < CurrentGuild.GuildMembers.Count; ++i) {

                Guild.GuildMember curMember = CurrentGuild.GuildMembers[i];

                if (curMember != null && curMember.BFID == bfid)

                    return curMember.GuildRank;

            }

        }



        return Guild.MemberType.None;

    }



    /// <summary>
    /// Linear scan of the pending invites. It returns false when there is no guild.
    /// </summary>
    public bool IsUserInvited( long bfid )

    {

        if (CurrentGuild != null && CurrentGuild.GuildInvites != null ) {

            for(int i = 0; i < CurrentGuild.GuildInvites.Count; ++i) {

                Guild.GuildInvite curInvite = CurrentGuild.GuildInvites[i];

                if (curInvite != null && curInvite.ToBFID == bfid )

                    return true;

            }

        }



        return false;

    }



    #region calls to the session

    /// <summary>
    /// Sends null for the open flag. SetGuildOptionOpen does the reverse and sends empty strings
    /// for every text field.
    /// </summary>
    public void SetGuildOptions( string Name = "", string Motto = "", string MOTD = "", string language = "", string countrycode = "" )

    {

        Anvil.Anvil.Session.SetGuildOptions( Name, Motto, MOTD, null, language, countrycode, OptionsChange );

    }



    public void SetGuildOptionOpen( bool Open )

    {

        Anvil.Anvil.Session.SetGuildOptions( string.Empty, string.Empty, string.Empty, Open, string.Empty, string.Empty, OptionsChange );

    }



    /// <summary>
    /// On success the guild is replaced with the returned data. Errors show the server's message
    /// text directly.
    /// </summary>
    public void OptionsChange( Response res )

    {

        UIManager.Instance.HideConnectingPopup();

        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("cannot_change"), res.ErrorMessage, null, null );

        }

        else

        {

            // The response is expected to carry the full guild. A partial response would parse to
            // null and clear CurrentGuild.
            CurrentGuild = ProcessGuildData( ( Dictionary<string, object> ) res.JSONObject );

            UpdateGuildInvites();

            InitialDone = true;

            EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildInfoUpdated );

        }

    }



    /// <summary>
    /// The session takes player before guild. Results are capped at 20.
    /// </summary>
    public void SearchGuilds( string guild, string player, System.Action<List<Guild>> callback )

    {

        // perhaps show something while its searching?

        Anvil.Anvil.Session.GuildSearch( player, guild, string.Empty, 20, a => { ParseSearch( a, callback ); } );

    }



    /// <summary>
    /// On error the callback is never invoked, so callers must not wait on it.
    /// </summary>
    public void ParseSearch( Response res, System.Action<List<Guild>> callback )

    {

        if ( res.IsError )

        {

            return ;

        }



        var guilds = new List<Guild>();



        // Data must be a list of dictionaries. Any other shape throws at these casts.
        List<object> searchResults = ( List<object> ) res.Data;

        foreach ( object o in searchResults )

        {

            Dictionary<string, object> data = ( Dictionary<string, object> ) o;



            long gid = -1;

            string cc = string.Empty;

            bool isOpen = true;

            string name = string.Empty;

            string motto = string.Empty;

            string lang = string.Empty;

            long size = -1;



            object tempObj = null;

            // I'm fairly confident I can do this because all of these will

            // return from the server as non-unicode strings.

            // ALTHOUGH...this seems to throw LocalizedString objects around

            // as strings ocassionally?



            bool parsedWell = true;

            // The unboxing casts need exact boxed types (long, bool, string). For example, a boxed
            // int under "gid" would throw.
            if ( data.TryGetValue( "gid", out tempObj))

                gid = (long)tempObj;

            else

                parsedWell = false;

            

            if ( data.TryGetValue( "cc", out tempObj))

                cc = (string)tempObj;

            else

                parsedWell = false;

            

            if ( data.TryGetValue( "open", out tempObj))

                isOpen = (bool)tempObj;

            else

                parsedWell = false;

            

            if (data.TryGetValue("name", out tempObj))

                name = (string)tempObj;

            else

                parsedWell = false;

            

            if (data.TryGetValue("motto", out tempObj))

                motto = (string)tempObj;

            else

                parsedWell = false;

            

            if (data.TryGetValue("lang", out tempObj))

                lang = (string)tempObj;

            else

                parsedWell = false;

            

            if (data.TryGetValue("size", out tempObj))

                size = (long)tempObj;

            else

                parsedWell = false;



            // An entry missing any of the seven fields is dropped with an assert. The other
            // entries are still returned.
            if ( parsedWell )

             {

                var guild = new Guild() 

                { 

                    GID = gid,

                    Open = isOpen,

                    Name = name,

                    Motto = motto,

                    Lang = lang,

                    CC = cc,

                    TotalMembers = (int)size

                };

                guilds.Add( guild );

             }

            else

            {

                BFDebug.Assert( "Invalid Guild, could not be processed" );

            }

        }



        if ( callback != null )

            callback( guilds );

    }



    public void GetGuild( long guildId, System.Action<Guild> callback )

    {

        // eventually move this somewhere else higher or use the searched guilds list

        Anvil.Anvil.Session.LoadGuild( guildId, a => { RecieveGuild( a, callback ); } );

    }



    /// <summary>
    /// The callback always runs and receives null on error or unparseable data.
    /// </summary>
    public void RecieveGuild( Response res, System.Action<Guild> callback )

    {

        var guild = res.IsError ? null : ProcessGuildData( (Dictionary<string, object>)res.JSONObject );



        if ( callback != null )

            callback( guild );

    }



    public void Invited( long guildId, System.Action<bool> callback )

    {

        Anvil.Anvil.Session.CheckInviteStatus( guildId, a => { InvitedHandler( a, callback ); } );

    }



    /// <summary>
    /// An error reports false, the same as "not invited". Success unboxes Data as a bool.
    /// </summary>
    public void InvitedHandler( Response res, System.Action<bool> callback )

    {

        if ( res.IsError )

        {

            if ( callback != null )

                callback( false );

        }

        else

        {

            if ( callback != null )

                callback( (bool)res.Data );

        }

    }



    /// <summary>
    /// Shares the join handler, so errors and success behave exactly as in JoinGuild.
    /// </summary>
    public void AcceptInvite( string msgid, System.Action<Guild> callback )

    {

        UIManager.Instance.ShowConnectingPopup( false, 0.0f);

        Anvil.Anvil.Session.AcceptGuildInvite( msgid, a => { JoinGuildResponseHandler( a, callback ); } );

    }



    public void JoinGuild( long guildID, System.Action<Guild> callback )

    {

        UIManager.Instance.ShowConnectingPopup( false, 0.0f);

        Anvil.Anvil.Session.JoinGuild( guildID, a => { JoinGuildResponseHandler( a, callback ); } );

    }



    // Display error messages for joining a guild

    // this is all kind of a mess and redundant?

    // The return message should be one of a small amount of messages, so this is kind of overkill when it could

    // just be a single lookup

    // note: server can not be clear about which in guild string they are returning.  not sure what to do.

    // to fix crufty Response Data, should try to convert on raw Response Data into the return type we want

    // we should do this probably at the Response level

    private void JoinGuildResponseHandler( Response res, System.Action<Guild> callback )

    {

        // Hidden first on both paths. The success path hides it again after the guild is set up.
        UIManager.Instance.HideConnectingPopup();



        if ( res.IsError )

        {

            LocalizedString message = string.Empty;

            // Server error keys are matched case-sensitively. Any other key falls through to a
            // generic message and an assert.
            switch ( res.ErrorMessage )

            {

                case "InGuild":

                    message = ProtoData.RTSData.LocString("join_guild_in_guild_error");

                    break;

                case "banned":

                    message = ProtoData.RTSData.LocString("join_guild_banned_error");

                    break;

                case "full":

                    message = ProtoData.RTSData.LocString("join_guild_full_error");

                    break;

                case "uninvited":

                    message = ProtoData.RTSData.LocString("join_guild_uninvited_error");

                    break;

                default:

                    message = ProtoData.RTSData.LocString("join_guild_unknown_error");

                    BFDebug.Assert( "join guild failed: {0}", res.ErrorMessage );

                    break;

            }



            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("unable_to_join"), message, null, null );

        }

        else

        {

            // The sim's guild id is synced before the new guild is parsed. Because CurrentGuild
            // still holds the old value at that point, the sync may also trigger its own load.
            SyncGuildMembershipFromSessionData();

            CurrentGuild = ProcessGuildData( (Dictionary<string, object>) res.JSONObject );
            // Restarts the poll timer so the next poll does not immediately refetch the guild just
            // joined.
            mTimeNextCheck = Anvil.Anvil.Session.Sim.Now + System.TimeSpan.FromSeconds(ProtoData.RTSData.ProtoGlobals.RequestGuildUpdateInterval);

            UpdateGuildInvites();

            // The chat is always replaced, because the joined guild has its own channel and
            // language.
            GuildChatManagerInstance = null;

            GuildChatManagerInstance = new ChatManagerUX()

            {

                IsGuildChat = true,

                _chatChannel = (int)CurrentGuild.Channel,

                _language = CurrentGuild.Lang

            };

            // Communication with the server was successful, hide connecting animation.

            UIManager.Instance.HideConnectingPopup();

            if ( callback != null )

                callback( CurrentGuild );



            // Log the analytics event

            if (QuestManagerUX.Instance != null)

                QuestManagerUX.Instance.FireEvent( new EventDescription( "join_guild" ) );

            EVVONEX.Stats.StatsTracking.LogBFEGuildJoin();

        }

    }



    /// <summary>
    /// Removes a pending invite on the server. The local list is trimmed only on success.
    /// </summary>
    public void Disinvite( long bfid, System.Action<bool> callback )

    {

        Anvil.Anvil.Session.UninviteToGuild( bfid, a => { DisinviteHandler( a, bfid, callback ); } );

    }



    public void KickFromGuild(long bfid )

    {

        Anvil.Anvil.Session.KickFromGuild( bfid, a => { KickHandler( a, bfid ); } );

    }



    /// <summary>
    /// On success only the first roster entry with this id is removed.
    /// </summary>
    public void KickHandler( Response res, long bfid )

    {

        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString( "unable_to_kick" ), res.ErrorMessage, null, null );

        }

        else

        {

            for( int i = 0; i < CurrentGuild.GuildMembers.Count; ++i )

            {

                if ( CurrentGuild.GuildMembers[i].BFID == bfid )

                {

                    CurrentGuild.GuildMembers.Remove( CurrentGuild.GuildMembers[i] );

                    EVVONEX.Stats.StatsTracking.LogBFEGuildKick( bfid );

                    break;

                }

            }

        }



        // Raised on both outcomes so the roster screen refreshes either way.
        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildRosterChanged );



        UIManager.Instance.HideConnectingPopup();

    }



    /// <summary>
    /// The callback is invoked on both paths, so callers must pass one.
    /// </summary>
    private void DisinviteHandler( Response res, long bfid, System.Action<bool> callback )

    {

        UIManager.Instance.HideConnectingPopup();



        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("unable_to_disinvite"), res.ErrorMessage, null, null );

            callback( false );

        }

        else

        {

            for( int i = 0; i < CurrentGuild.GuildInvites.Count; ++i )

            {

                if ( CurrentGuild.GuildInvites[i].ToBFID == bfid )

                {

                    CurrentGuild.GuildInvites.Remove( CurrentGuild.GuildInvites[i] );

                    break;

                }

            }

            callback( true );

        }

    }



    /// <summary>
    /// The handler records Officer locally on success.
    /// </summary>
    public void Promote( long bfid )

    {

        Anvil.Anvil.Session.SetGuildRank( bfid, 1, a => { PromoteHandler( a, bfid ); } );

    }



    public void PromoteHandler( Response res, long bfid )

    {

        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString( "unable_to_promote" ), res.ErrorMessage, null, null );

        }

        else

        {

            for( int i = 0; i < CurrentGuild.GuildMembers.Count; ++i )

            {

                if ( CurrentGuild.GuildMembers[i].BFID == bfid )

                {

                    CurrentGuild.GuildMembers[i].GuildRank = Guild.MemberType.Officer;

                }

            }

            EVVONEX.Stats.StatsTracking.LogBFEGuildPromote( bfid );

        }



        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildRosterChanged );



        UIManager.Instance.HideConnectingPopup();

    }



    /// <summary>
    /// The handler records Member locally on success.
    /// </summary>
    public void Demote( long bfid )

    {

        Anvil.Anvil.Session.SetGuildRank( bfid, 2, a => { DemoteHandler( a, bfid ); } );

    }



    public void DemoteHandler( Response res, long bfid )

    {

        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString( "unable_to_demote" ), res.ErrorMessage, null, null );

        }

        else

        {

            for( int i = 0; i < CurrentGuild.GuildMembers.Count; ++i )

            {

                if ( CurrentGuild.GuildMembers[i].BFID == bfid )

                {

                    CurrentGuild.GuildMembers[i].GuildRank = Guild.MemberType.Member;

                }

            }

            EVVONEX.Stats.StatsTracking.LogBFEGuildDemote( bfid );

        }



        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildRosterChanged );

        UIManager.Instance.HideConnectingPopup();

    }



    /// <summary>
    /// The handler makes the target Leader locally on success.
    /// </summary>
    public void MakeGuildmaster( long bfid )

    {

        Anvil.Anvil.Session.SetGuildRank( bfid, 0, a => { MakeGuildMasterHandler( a, bfid ); } );

    }



    public void MakeGuildMasterHandler( Response res, long bfid )

    {

        if ( res.IsError )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString( "unable_to_make_leader" ), res.ErrorMessage, null, null );

        }

        else

        {

            for( int i = 0; i < CurrentGuild.GuildMembers.Count; ++i )

            {

                if ( CurrentGuild.GuildMembers[i].BFID == bfid )

                {

                    CurrentGuild.GuildMembers[i].GuildRank = Guild.MemberType.Leader;

                }

            }

            // The local player, who handed over leadership, is recorded as Officer.
            Player.GuildRank = Guild.MemberType.Officer;

        }



        EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildRosterChanged );

        UIManager.Instance.HideConnectingPopup();

    }



    /// <summary>
    /// Shows the connecting popup. Both handler paths hide it.
    /// </summary>
    public void LeaveGuild( System.Action leftCallback )

    {

        UIManager.Instance.ShowConnectingPopup( false, 0.0f);

        Anvil.Anvil.Session.LeaveGuild( response => { LeaveGuildResponseHandler( response, leftCallback ); } );

    }



    private void LeaveGuildResponseHandler( Response res, System.Action callback )

    {

        if ( res.IsError )

        {

            UIManager.Instance.HideConnectingPopup();

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("leave_guild_error"), res.ErrorMessage, null, null );



        }

        else

        {

            // The sim's guild id is synced before local state is cleared.
            SyncGuildMembershipFromSessionData();

            EVVONEX.Stats.StatsTracking.LogBFEGuildLeave();



            CurrentGuild = null;

            Player = null;

            GuildChatManagerInstance = null;



            EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildChanged );

            // Guild feed messages belong to the guild just left, so they are discarded.
            FeedManagerUX.Instance.mGuildFeedMessages.Clear();



            // Log the analytics event

            if (QuestManagerUX.Instance != null)

                QuestManagerUX.Instance.FireEvent( new EventDescription( "leave_guild" ) );



            if ( callback != null )

                callback();

        }



        // Hidden again after both paths. The error path has already hidden it once.
        UIManager.Instance.HideConnectingPopup();

    }

    #endregion





    #region GetPlayerInfo/GetGuildInfo methods



    /// <summary>

    /// Collects Summary Information about the guild and calls the provided callback.

    /// May be instant if we have this guild in the cache, otherwise fetch it from the server.

    /// </summary>

    public GuildSummaryInfo GetGuildSummaryInfo( long gid, System.Action<GuildSummaryInfo> callback )

    {

        // Returns the cached value, or null if not cached. A fetched value reaches the caller only
        // through the callback.
        GuildSummaryInfo info = null;



        if ( GuildInfoCache.TryGetValue( gid, out info ) )

        {

            // we have this data, we can return it right away

            if ( callback != null )

                callback( info );

        }

        else

        {

            // go get it

            Anvil.Anvil.Session.GetGuildInfo( gid, delegate(Response res)

            {

                if ( res.IsError )

                {

                    // On error the callback is never invoked and nothing is cached.
                    return ;

                }



                Dictionary<string, object> response = res.Data as Dictionary<string, object>;

                info = new GuildSummaryInfo();

                info.ParseData( response );

                // Written by assignment, not Add, so two concurrent fetches for one guild do not
                // throw.
                GuildInfoCache[ gid ] = info;



                if ( callback != null )

                    callback( info );

            });

        }



        return info;

    }



    /// <summary>

    /// Attempts to collect Summary Information about the specified player.

    /// If we dont' have the data cached, we will fetch it from the server, which may be delayed.

    /// The provided callback will be invoked if/when we recieve (or have) the data.

    /// The callback may never be called if we do not have the data cached.

    /// </summary>

    public UserInfo GetPlayerSummaryInfo( long bfid, System.Action<UserInfo> callback, bool returnEvenIfNull=false )

    {

        // Returns null unless cached. By default the callback is skipped when the server returns
        // no user.
        UserInfo info = null;



        if ( UserInfoCache.TryGetValue( bfid, out info ) )

        {

            // we have this data, we can return it right away

            if ( callback != null )

                callback( info );

        }

        else

        {

            // go get it

            // It is expensive to fetch vs. mg crests both because it's a remote call, but

            // also (AFAICT) because it is served live from the database. We need a batch

            // fetch for mgs for sure, and probably for player also. Or make the Summary

            // Info query cache-able, or have the server always send the data when it does

            // the user info query on login, and store it all in the session instead

            // of retrieving it via a separate command. I didn't want to move the query

            // that requests both info types because I didn't want to muck around with it

            // just prior to launch.

            Anvil.Anvil.Session.GetUserInfoByBFID( bfid, delegate(Response res)

            {

                if ( res.IsError )

                    return ;



                List<object> response = res.Data as List<object>;

                // An empty result calls back with null only when returnEvenIfNull is set.
                if ( response != null && response.Count >= 1 ) 

                {

                    Dictionary<string, object> o = response[ 0 ] as Dictionary<string, object>;



                    info = UserInfo.CreateFrom( o );

                    UserInfoCache[ bfid ] = info;



                    if ( callback != null )

                        callback( info );

                }

                else if ( returnEvenIfNull ) {

                    callback( null );

                }

            });

        }



        return info;

    }

    #endregion



    #region create guild

    /// <summary>
    /// Checks costs locally before sending. It runs the command directly, offers a gold top-up, or
    /// sends gem shortfalls to the shop.
    /// </summary>
    public void CreateGuild( string guildName, System.Action onSuccess )

    {

        var cmd = new CreateGuildCommand( guildName );



        // Kept as a delegate so the gold top-up dialog can retry the same command after the
        // purchase.
        System.Action TryExecute = delegate()

        {

            UIManager.Instance.ShowConnectingPopup( false, 0.0f );

            Anvil.Anvil.UxManager.ProcessBuilderCommand( cmd, delegate( RTSSession.ProcessResults result )

            {

                if ( result.SimProcessed )

                {

                    // Syncs guild membership into the sim right after the command succeeds, so the
                    // player's guild id reflects the new guild.
                    Anvil.Anvil.UxManager.ProcessBuilderCommand( new SyncGuildMembershipCommand(), null );

                    InitialDone = true;



                    object guildObj;

                    // A successful command without a guild dictionary still counts as success. The
                    // local guild is then left unset until a later load.
                    if ( result.Data != null && result.Data.TryGetValue( "guild", out guildObj ))

                    {

                        var guildDict = guildObj as Dictionary<string, object>;



                        if (guildDict != null) {

                            NewlyCreatedGuild(guildDict);

                           

                            EVVONEX.Stats.StatsTracking.LogBFEGuildCreate();

                        }

                    }



                    EVVONEX.Anvil.Anvil.ActiveUX.RaiseEvent( RTSBaseModeUX.RTSUXEventType.GuildChanged );



                    UIManager.Instance.HideConnectingPopup();



                    if ( onSuccess != null )

                        onSuccess();

                }

                else

                {

                    UIManager.Instance.HideConnectingPopup();



                    switch ( result.ErrorCode )

                    {

                        // Filtered and Taken both mean the name cannot be used, so they share one
                        // message.
                        case "Filtered":

                        case "Taken":

                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("name_invalid"), ProtoData.RTSData.LocString("unable_to_create_guild_name"), null, null );

                            break;

                        case "InGuild":

                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("error_creating_guild"), ProtoData.RTSData.LocString("unable_to_create_guild_in_guild"), null, null );

                            break;

                        default:

                            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("something_went_wrong"), ProtoData.RTSData.LocString("unable_to_create_guild"), null, null );

                            break;

                    }

                }

            });

        };



        // Evaluates against the local builder sim only. Nothing is sent yet.
        EVVONEX.PELMEVEL.RTS.BuilderUserCommand.EvalResult result = cmd.EvaluateExecute( EVVONEX.Anvil.Anvil.BuilderSim );



        // if evaluated cost is 0, then everything is affordable, go for it.

        // result == false composite that describes what would be prevented if executed

        if ( result )

        {

            // All requirements are met, so the command is sent now.
            TryExecute();

        }

        else if ( result.OnlyCostsFailed && result.FailedCostCount == 1 && result.FailedCosts[0].Resource == ProtoData.RTSResource.gold )

        {

            // the only condition that would prevent it from being affordable is insufficent minerals.

            // get more resources popup

            FixedPointNumber deficit = EVVONEX.Anvil.Anvil.BuilderSim.GetMissingResourceAmount( result.FailedCosts[0] );



            // Offers to buy exactly the missing gold amount, then reruns TryExecute.
            UIManager.Instance.PushDialog<GemUseDialog>( new GemUseDialog.SetupData()

                {

                    type = GemUseDialog.GemUseCases.NeedResources,

                    ResourceType = ProtoData.RTSResource.gold,

                    ResourcesNeeded = deficit,

                    GetResourceFirst = true,

                    callback = TryExecute

                });

        }

        else if ( result.OnlyCostsFailed && result.FailedCostCount == 1 && result.FailedCosts[ 0 ].Resource == ProtoData.RTSResource.gems )

        {

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnlyExitClick, ProtoData.RTSData.LocString( "not_enough_gems" ), ProtoData.RTSData.LocString("purchase_more_gems_to_complete_purchase"), ProtoData.RTSData.LocString("get_gems"), delegate()

            {

                UIManager.Instance.GoToShop( ProtoData.ProtoShopCategory.GemsCategory.Proto as ProtoShopCategory );

            }, null );

        }

        else

        {

            // We should never get here

            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, ProtoData.RTSData.LocString("error_creating_guild"), result.GetJoinedErrorMessages( "\n", ProtoData.RTSData.LocString("try_again_later") ), null, null );

        }



    }

    #endregion



    #region Handle Requesting Player Guild Membership

    /// <summary>
    /// Fetches membership from the server and pushes the next social fetch back by
    /// SocialFetchInterval. The callback reports only whether the request succeeded.
    /// </summary>
    public void RefreshGuildMembership( System.Action<bool> fetchGuildMembershipCallback=null )

    {

        // Set before the request, so a failed fetch still delays the next periodic one.
        Anvil.Anvil.UxManager.NextTimeUpdateSocialFetch = Anvil.Anvil.BuilderSim.Now + System.TimeSpan.FromSeconds( ProtoData.RTSData.ProtoGlobals.SocialFetchInterval );



        // forcePush true to make sure we get latest data from sim first (mostly used when in manage guild scene and mallocing that front end isn't fresh with join/leave data when it grabs a leftover stale local variable for its data)



        Anvil.Anvil.Session.FetchGuildMembership(delegate( Response res )

        {

            // On error the callback gets false and the local guild state is left as it is.
            if ( res.IsError )

            {

                if ( fetchGuildMembershipCallback != null )

                    fetchGuildMembershipCallback( false );



                return ;

            }



            if ( fetchGuildMembershipCallback != null )

                fetchGuildMembershipCallback( true );



            // The callback runs before the sync, so it still sees the pre-sync CurrentGuild.
            SyncGuildMembershipFromSessionData();

        }, null, true );       

    }



    /// <summary>
    /// Pushes membership into the sim, then reconciles CurrentGuild with the sim's guild id. A
    /// guild id of -1 clears the guild, and any other mismatch starts a reload.
    /// </summary>
    private void SyncGuildMembershipFromSessionData()

    {

        // We should never get into this state but if something has gone very wrong this is the way to fix it.

        var cmd = new SyncGuildMembershipCommand();

        // it may fail if for example our guildId has not been successfully saved to the sim after creating a guild, so don't do an update, cuz this will only confuse what should be consistent here

        if ( cmd.CanExecute( Anvil.Anvil.BuilderSim ) )

        {

            Anvil.Anvil.UxManager.ProcessBuilderCommand( cmd, null );



            // I don't see how we could get into a state in which we had a different guild id on the server

            // than we did in our !current local state, but there may be some edge cases where I argued 

            // that [current sim execution] > [server response for some command]

            long localGuildId = Anvil.Anvil.BuilderSim.Player.GuildID;

            // -1 stands for no guild on both sides, so a player without a guild and with no
            // CurrentGuild counts as in sync.
            long serverGuildId = this.CurrentGuild != null ? this.CurrentGuild.GID : -1;



            // Only a mismatch acts. Matching ids leave CurrentGuild untouched.
            if ( localGuildId != serverGuildId )

            {

                // we are probably out of sync

                // this fires off an async loading

                if ( localGuildId == -1 ) {

                    // we don't have a guild anymore

                    CurrentGuild = null;

                } else {

                    // fetch the latest guild

                    Anvil.Anvil.Session.LoadPlayerGuild( SetupGuild );

                }

            }

        }

        else

        {

            // server data might not be available yet

            // hopefully we rectified the situation incrementally by fetching this peridoic, it seems pretty

            // rare for this to happen

        }



    }

    #endregion

}
