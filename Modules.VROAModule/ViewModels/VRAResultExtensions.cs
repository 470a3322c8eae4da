using Common.Interfaces.Enums;

namespace Modules.VROAModule.ViewModels
{
    public static class VRAResultExtensions
    {
        /// <summary>The child turned to the signal.</summary>
        public static bool IsResponse(this VRAResult result)
        {
            return result == VRAResult.Pass || result == VRAResult.JustResponse || result == VRAResult.SemiJustResponse;
        }

        public static bool IsNoResponse(this VRAResult result)
        {
            return result == VRAResult.Fail || result == VRAResult.NoResponse;
        }

        /// <summary>A judged trial (response or none); inattentive, useless, puppet and empty slots are not.</summary>
        public static bool IsScored(this VRAResult result)
        {
            return result.IsResponse() || result == VRAResult.Fail;
        }

        /// <summary>The trial counts (for the no-sound-trial rate).</summary>
        public static bool IsTestValid(this VRAResult result)
        {
            return result.IsScored();
        }

        /// <summary>A response becomes an audiogram point.</summary>
        public static bool CanScore(this VRAResult result)
        {
            return result.IsResponse();
        }

        /// <summary>A later key corrects a judged result into another one.</summary>
        public static bool CanReplace(this VRAResult result, VRAResult old)
        {
            return old.IsScored() && result != old;
        }

        public static AudStatus ToAudStatus(this VRAResult result)
        {
            return AudStatus.OK;
        }

        public static VRAResult ToVRAResult(this AudStatus status)
        {
            return status == AudStatus.OK ? VRAResult.Pass : VRAResult.Fail;
        }
    }
}
