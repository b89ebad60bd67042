namespace PrineBex
{
    internal enum UiServerStatus
    {
        Undefined,
        RunningAndCorrect,
        Corrupted,
        RunningAndHasIssues,
    }
}
