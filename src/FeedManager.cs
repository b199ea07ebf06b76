using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Time;

/// <summary>
/// Centralized place for game code to make calls to generate feed messages and poll for new messages.
/// </summary>
public sealed class FeedManager
{
    // lifetime of a feed (in millis). If it isn't picked up in this time, it'll be destroyed on the server.
    // Right now, this is set for 2 weeks
    public static long FEED_LIFETIME = 1209600000L;

    /// <summary>
    /// Generates a feed message of a type specified by the caller in ProtoData.
    /// </summary>
    /// <param name="sim">The simulator being used for this universe</param>
    /// <param name="feedType">The feed type specified from the game data</param>
    /// <param name="userMessage">The message given to the feed </param>
    public static void PostFeedMessage(RTSBuilderSim sim, ProtoFeedType feedType, string userMessage, Dictionary<string, object> additionalData)
    {

        // objMap is filled here but not passed to anything else inside this method.
        Dictionary<string, object> objMap = new Dictionary<string, object>();

        // Any '|' in the message becomes a space, so the text cannot contain a pipe character. A
        // null userMessage throws at this point.
        string newMessage = userMessage.Replace('|', ' ');

        objMap.Add("msg", newMessage);

        if (additionalData != null)
        {
            foreach (KeyValuePair<string, object> additional in additionalData)
            {
                // Uses the indexer instead of Add, so an entry in additionalData with the key
                // "msg" replaces the cleaned message, and duplicate keys keep the last value.
                objMap[additional.Key] = additional.Value;
            }
        }

        sim.SimStats.StoreGamefeedShare();
    }

    public static void PostFeed(RTSBuilderSim sim, ProtoFeedType feedType, Dictionary<string, object> additionalData)
    {
        Dictionary<string, object> objMap = new Dictionary<string, object>();

        if (additionalData != null)
        {
            foreach (KeyValuePair<string, object> additional in additionalData)
            {
                objMap[additional.Key] = additional.Value;
            }
        }
    }

    /// <summary>
    /// Counts whole 86400-second (one-day) periods since the Unix epoch, with an offset of -6 given
    /// to AbsoluteTimeChunkFromUnixEpoch. Every time inside one such day returns the same period
    /// number.
    /// </summary>
    public static long GetCurrentTimePeriodForSocialReward(RTSSimulation sim)
    {
        return TimeUtils.AbsoluteTimeChunkFromUnixEpoch(sim.Now, 86400, -6);
    }
}
