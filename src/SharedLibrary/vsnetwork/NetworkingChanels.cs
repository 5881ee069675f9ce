/*
 * Provides the request and response channel names for claim lookups, and a ProtoBuf message
 * holding a requested position and who claimed it.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;

namespace SharedLibrary.vsnetwork
{
    public class ChannelNames
    {
        private ChannelNames()
        { }

        public static readonly string ClaimInfoRequest = "ClaimInfoRequestChannel";
        public static readonly string ClaimInfoRespone   = "ClaimInfoResponseChannel";
    }


    /// <summary>
    /// AllPublic serializes the public properties without per-member attributes.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]

    public class ClaimInfoData
    {
        public string ClaimedBy { get; set; } = "";
        public BlockPos RequesteBlockPos { get; set; } 
    }
}
