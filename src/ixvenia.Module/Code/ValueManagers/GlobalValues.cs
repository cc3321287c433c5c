/*
 * Exposes one app-wide boolean flag stored in the DevExpress ValueManager under
 * "activatedMailService". Reading yields false, and writing is ignored, whenever the manager
 * reports it cannot manage a value.
 */
using DevExpress.Persistent.Base;

namespace ixvenia.Module.Code.ValueManagers
{
    public class GlobalValues
    {
        public static bool ActivatedMailService
        {
            get
            {
                IValueManager<bool> valueManager = ValueManager.GetValueManager<bool>("activatedMailService");
                return valueManager.CanManageValue && valueManager.Value;
            }
            set
            {
                IValueManager<bool> valueManager = ValueManager.GetValueManager<bool>("activatedMailService");
                if (valueManager.CanManageValue)
                    valueManager.Value = value;
            }
        }
    }
}
