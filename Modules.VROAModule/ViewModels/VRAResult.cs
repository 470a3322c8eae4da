namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Result of one VRA trial. The first six are what the traditional test logs (NotScored must stay 0: it is the
    /// start value of a pending result); the rest are the marks of the logging table's legend.
    /// </summary>
    public enum VRAResult
    {
        NotScored = 0,
        Pass,
        Fail,
        Inattentive,
        Useless,
        Puppet,
        NoResponse,
        PossibleCue,
        SemiJustResponse,
        JustResponse,
        Break,
        None,
        NoTrial,
    }
}
