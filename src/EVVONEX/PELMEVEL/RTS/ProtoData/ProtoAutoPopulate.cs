/*
 * Reads an autopopulate proto from a binary stream. The base proto fields come first, then a
 * level, a list of building proto IDs and a map from proto IDs to card level and star counts.
 */
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName( "autopopulate" )]
    public class ProtoAutoPopulate : ProtoBase
    {
        public int Level;
        public List< ProtoId > ProtoBuildings = new List< ProtoId >();
        public Dictionary< ProtoId, CardDescription > ProtoCards = new Dictionary< ProtoId, CardDescription >( ProtoId.Comparer );


        public override void Load( BinaryReader reader )
        {
            base.Load( reader );

            Level = reader.Read7BitEncodedInt32();
            ProtoBuildings = reader.ReadList< ProtoId >();
            // The cards are read into the existing ProtoCards dictionary, so its ProtoId.Comparer
            // still governs key matching.
            reader.ReadDictionary( r => r.Read< ProtoId >(), r => r.Read< CardDescription >(), ProtoCards );
        }


        public class CardDescription : IStreamSerializable
        {
            public int mLevel;
            public int mStars;


            /// <summary>
            /// Writes the level and then the stars, which is the order Load reads them back.
            /// </summary>
            public void Save( BinaryWriter writer )
            {
                writer.Write7BitEncodedInt32( mLevel );
                writer.Write7BitEncodedInt32( mStars );
            }


            public void Load( BinaryReader reader )
            {
                mLevel = reader.Read7BitEncodedInt32();
                mStars = reader.Read7BitEncodedInt32();
            }
        }
    }
}
