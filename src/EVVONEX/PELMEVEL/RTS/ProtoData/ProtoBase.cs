/*
 * Holds the identity shared by every proto: an ID, a name taken from that ID, and deleted and
 * grantable flags, all filled by Load from a binary stream. Subclasses call base.Load first, so
 * these fields lead each record. SetId guards against changing an ID once it is set, while
 * SetIdUnsafe assigns without checks.
 */
using System.IO;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Base class for all proto data.
    /// </summary>
    public abstract class ProtoBase : IStreamSerializable
    {
        private string mName;
        private bool mDeleted;
        private bool mGrantable;
        private ProtoId mId = ProtoId.Null;

        public string Name     { get { return mName; } set { mName = value; } }
        public bool   Deleted  { get { return mDeleted; } }
        public bool   Grantable { get { return mGrantable; } }

        public ProtoId Id
        {
            get { return mId; }
            internal set { SetId( value ); }
        }

        /// <summary>
        /// Reusing the same non-null ID is reported only when sameValueIsError is true, and the
        /// value is still assigned. A different or null replacement is reported, and the old ID is
        /// kept.
        /// </summary>
        void SetId( ProtoId value, bool sameValueIsError = true )
        {
            if ( mId.IsNotNull && value.IsNotNull )
            {
                if ( mId == value )
                {
                    if ( sameValueIsError )
                    {
                        BFDebug.Assert( "Trying to set Proto {0}'s ID twice (with same value)",
                                        mId.ToString() );
                    }
                }
                else
                {
                    BFDebug.Assert( "Trying to set Proto {0}'s ID to {1}",
                                    mId.ToString(), value );
                    return;
                }
            }
            else if ( mId.IsNotNull && value.IsNull )
            {
                BFDebug.Assert( "Trying to set Proto {0}'s ID to null",
                                mId.ToString() );
                return;
            }

            SetIdUnsafe( value );
        }

        public void SetIdUnsafe( ProtoId value )
        {
            mId = value;
        }

        public override string ToString()
        {
            return Id.ToString();
        }

        public void Save( BinaryWriter writer )
        {
            BFDebug.Assert( "ProtoBase can not be serialized on device" );
        }

        public virtual void Load( BinaryReader reader )
        {
            // Passes false, so loading a proto whose ID already matches the stream is not
            // reported.
            SetId( reader.Read< ProtoId >(), false );
            // Name comes from the ID, so the ID must be set before this line.
            mName = Id.Name;
            mDeleted = reader.ReadBoolean();
            mGrantable = reader.ReadBoolean();
        }
    }
}
