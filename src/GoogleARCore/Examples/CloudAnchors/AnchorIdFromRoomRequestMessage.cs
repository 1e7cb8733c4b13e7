/*
 * Network message carrying a room id. Deserialize reads back the single Int32 that Serialize
 * writes after the base fields.
 */
using UnityEngine.Networking;

namespace GoogleARCore.Examples.CloudAnchors
{
    public class AnchorIdFromRoomRequestMessage : MessageBase
    {
        public int RoomId;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(RoomId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            RoomId = reader.ReadInt32();
        }
    }
}
