using System;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// Shows the help for one topic through the viewer the host program sets in ShowTopic.
    /// </summary>
    public class HelpAction
    {
        public static Action<string> ShowTopic { get; set; }

        public HelpAction(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }

        public void Execute()
        {
            ShowTopic?.Invoke(Topic);
        }
    }
}
