/*
 * A user with friend, pending and suggested flags, a mail id and a timestamp; equality and hashing
 * go by BFID alone, so one BFID counts once in sets and dictionaries.
 */
using EVVONEX.PELMEVEL.RTS;

public class Friend : UserInfo, System.IEquatable<Friend>
{
    public bool Suggested;
    public bool IsFriend;
    public bool IsPending;
    public string MailId;
    public long Timestamp = -1;

    public Friend(long bfid_)
    {
        BFID = bfid_;
    }

    public override int GetHashCode()
    {
        return this.BFID.GetHashCode();
    }
    
    public override bool Equals(object obj)
    {
        // Null or a non-Friend object is never equal.
        Friend fm = obj as Friend;

        return fm != null && Equals(fm);
    }

    public bool Equals(Friend other)
    {
        return other != null && this.BFID.Equals(other.BFID);
    }
}
