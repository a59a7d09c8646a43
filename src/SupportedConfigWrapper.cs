using System.Collections.Generic;
using igfxDHLib;
using GfxUI.DataHandler;

namespace GfxUI.Display
{
    public class SupportedConfigWrapper
    {
        /// <key value > OpMode,value = Dev Config for opmode>
        public Dictionary<uint, List<CUI_DEVICE_CONFIG>> OpModeDeviceConfigMap;
        public uint dwAvailDev;
        public uint dwTotal;
        public bool ThreeDisplaysSupported = true;

        public SupportedConfigWrapper(ref CUI_SUPPORTED_CONFIG supportedConfig)
        {
            OpModeDeviceConfigMap = new Dictionary<uint, List<CUI_DEVICE_CONFIG>>();
            dwTotal = supportedConfig.dwTotal;
            dwAvailDev = supportedConfig.dwAvailDev;

            // DeviceConfig must hold at least dwTotal entries.
            for (uint i = 0; i < dwTotal; i++)
            {
                CUI_DEVICE_CONFIG dCfg = new CUI_DEVICE_CONFIG();
                dCfg.dwOperatingMode = supportedConfig.DeviceConfig[i].dwOperatingMode;
                // Exactly three display slots are copied, so each source entry must have at least
                // three.
                dCfg.DispDev = new ushort[Constants.MAX_DISPLAYS];
                for (uint j = 0; j < Constants.MAX_DISPLAYS; j++)
                {
                    dCfg.DispDev[j] = supportedConfig.DeviceConfig[i].DispDev[j];
                }
                
                CreateOrAppendDeviceConfig(dCfg, supportedConfig.DeviceConfig[i].dwOperatingMode);
            }
           
            // ThreeDisplaysSupported stays true if any one of these four mode keys received at
            // least one config.
            if (!OpModeDeviceConfigMap.ContainsKey(16u)
                && !OpModeDeviceConfigMap.ContainsKey(32u)
                && !OpModeDeviceConfigMap.ContainsKey(1024u)
                && !OpModeDeviceConfigMap.ContainsKey(2048u))
            {
                ThreeDisplaysSupported = false;
            }
            //Current supported config call arent supporting the Hybrid Mode.
            //So a temporary fix to add hybrid mode as well, because CAPI supports
            //setting it.
            if (Utils.IsWinTOrAbove())
            {
                CUI_GET_CURRCONFIG_ARGS _tempCurrentConfig = new CUI_GET_CURRCONFIG_ARGS();
                DisplayConfig.GetCurrentConfig(ref _tempCurrentConfig);
                if (Utils.IsHybridMode( _tempCurrentConfig.systemTopology.dwOpMode))
                {
                    // Because supportedConfig is passed by ref, the caller's structure also sees
                    // the raised count.
                    AddHybridModetoSupportedConfig(ref supportedConfig, ref _tempCurrentConfig);
                }
            }
        }

        /// <summary>
        /// Configs are grouped per mode in the driver's order. The first config for a mode creates
        /// its list. The input is returned unchanged.
        /// </summary>
        private CUI_DEVICE_CONFIG CreateOrAppendDeviceConfig(CUI_DEVICE_CONFIG deviceConfig, uint opmodeToInsert)
        {
            if (OpModeDeviceConfigMap.ContainsKey(opmodeToInsert))
            {
                OpModeDeviceConfigMap[opmodeToInsert].Add(deviceConfig);
            }
            else
            {
                List<CUI_DEVICE_CONFIG> list = new List<CUI_DEVICE_CONFIG>();
                list.Add(deviceConfig);
                OpModeDeviceConfigMap.Add(opmodeToInsert, list);
            }

            return deviceConfig;
        }

        
        //This is temporary fix. Which will break, if MSFT removes the Undocumented API support for getting
        //configuration and transition.
        private void AddHybridModetoSupportedConfig(ref CUI_SUPPORTED_CONFIG supportedConfig, ref CUI_GET_CURRCONFIG_ARGS _tempCurrentConfig)
        {
            // Writes only the operating mode at the old count, then increments the caller's
            // count. The wrapper's own dwTotal keeps the count the driver reported.
            supportedConfig.DeviceConfig[supportedConfig.dwTotal].dwOperatingMode = (ushort)_tempCurrentConfig.systemTopology.dwOpMode;
            // The hybrid mode is listed as a key with an empty device list, so callers see the
            // mode but no display combinations for it.
            OpModeDeviceConfigMap.Add(supportedConfig.DeviceConfig[supportedConfig.dwTotal].dwOperatingMode, new List<CUI_DEVICE_CONFIG>());
            supportedConfig.dwTotal++;
        }

    }
}
