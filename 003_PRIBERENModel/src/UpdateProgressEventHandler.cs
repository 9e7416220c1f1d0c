/*
 * Handler signature for progress updates, using the standard ProgressChangedEventArgs.
 */
using System.ComponentModel;

namespace PRIBEREN.Model
{
    public delegate void UpdateProgressEventHandler(object sender, ProgressChangedEventArgs e);
}
