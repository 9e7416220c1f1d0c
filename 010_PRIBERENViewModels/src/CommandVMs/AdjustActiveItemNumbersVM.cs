/*
 * Command view model whose apply step does nothing but report success.
 */
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class AdjustActiveItemNumbersVM : CommandVM
    {
        protected override bool OnApply()
        {
            return true;
        }
    }
}
