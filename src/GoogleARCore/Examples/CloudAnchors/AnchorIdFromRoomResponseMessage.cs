/*
 * Network reply with a found flag and an anchor id string. Deserialize must read the boolean and
 * then the string, in the same order Serialize wrote them.
 */
using UnityEngine.Networking;

namespace GoogleARCore.Examples.CloudAnchors
{
    public class AnchorIdFromRoomResponseMessage : MessageBase
    {
        public bool Found;
        public string AnchorId;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Found);
            writer.Write(AnchorId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Found = reader.ReadBoolean();
            AnchorId = reader.ReadString();
        }
    }
}
