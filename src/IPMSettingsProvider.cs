/*
 * A settings provider bound to this module by passing IMPModuleAppSettings.IMPModuleId to its
 * CoreSettingsProvider base.
 */
using Mars.Common.Profiles;

namespace ImageProcessorModule
{
    class IPMSettingsProvider : CoreSettingsProvider
    {
        #region Constructor

        public IPMSettingsProvider()
            : base(IMPModuleAppSettings.IMPModuleId)
        { }

        #endregion
    }
}
