namespace PRIBEREN.Model
{
    /// <summary>
    /// Progress of a long run (e.g. manufacturing drawings); StepWithCheck returns true when the
    /// user cancelled.
    /// </summary>
    public interface IProgressReporter
    {
        void Start(int stepCount);
        bool StepWithCheck(string message);
        bool StepWithCheck(ref string message);
        IProgressReporter AddChildProgress(int stepCount);
        void Finish();
    }
}
