// Stand-in for the graphics driver's COM interface library: the structs and enums that the
// program exchanges with the driver. Array fields are plain managed arrays, sized by whoever
// fills the struct (see DataHandlerClass).
using System;

namespace igfxDHLib
{
    /// <summary>Abstract operating modes. The driver's own mode types (dwOpMode) map to these.</summary>
    public enum OPMODE : uint
    {
        OPMODE_SINGLE = 1,
        OPMODE_CLONE = 2,
        OPMODE_EXTENDED = 3,
        OPMODE_CUSTOM = 4,
        OPMODE_COLLAGE = 5,
        OPMODE_HYBRID = 6,
        OPMODE_T2 = 7,
        VIRTUAL_DISPLAY_MODE_MAXIMIZE = 8
    }

    public enum CUI_DISPLAY_TYPE : uint
    {
        CUI_DISPLAY_TYPE_UNKNOWN = 0,
        CUI_INTEGRATED_DIGITAL_PANEL = 1,
        CUI_EDP = 2,
        CUI_MIPI = 3,
        CUI_HDMI = 4,
        CUI_DP = 5,
        CUI_DISPLAY_TYPE_MIRACAST = 6
    }

    /// <summary>Collage layouts; 0 is no layout (not collage), as the page's SetCollageLayout writes it.</summary>
    public enum CUI_COLLAGE_TYPE : uint
    {
        CUI_COLLAGE_HORIZONTAL = 1,
        CUI_COLLAGE_VERTICAL = 2
    }

    public enum CUI_IMP_ORDINAL : uint
    {
        CUI_IO_PRIMARY = 0,
        CUI_IO_SECONDARY = 1,
        CUI_IO_TERTIARY = 2
    }

    public enum _CUI_SCAN_LINE_ORDER : uint
    {
        CUI_IS_PROGRESSIVE = 0,
        CUI_IS_INTERLACED = 1
    }

    public enum _CUI_SCALING_MODE : uint
    {
        CUI_SCALE_CUSTOM = 8
    }

    public enum _CUI_ASPECT_RATIO : uint
    {
        /// <summary>Maintain display scaling.</summary>
        CUI_CP_USE_MDS = 64
    }

    /// <summary>HDMI picture aspect ratios: 4:3 (1), 16:9 (2), both (3); FULLSCREEN is the scaling option 2.</summary>
    public enum _CUI_ASPECT_RATIO_OPTIONS : uint
    {
        CUI_ASPECT_OPTION_PROPORTIONAL = 1,
        CUI_ASPECT_OPTION_PROPORTIONAL_16_9 = 2,
        CUI_ASPECT_OPTION_STRETCHED = 3,
        CUI_ASPECT_OPTION_ALL = 3,
        CUI_ASPECT_OPTION_FULLSCREEN = 2
    }

    public enum _CUI_CHANGE_FLAGS : uint
    {
        CUI_CHANGE_MODE = 0x1
    }

    public enum _CUI_DISPLAY_INDEX : uint
    {
        MAX_SUPPORTED_DISPLAYS = 3
    }

    public enum _OVERRIDE_SCALING : uint
    {
        NO_OVERRIDE_SCALE = 0,
        OVERRIDE_OVERRIDE_SCALE = 1
    }

    public enum CUIErrorCode : uint
    {
        CUI_SUCCESS = 0,
        CUI_ADD_MODE_ALREADY_EXISTS = 1,
        CUI_ADD_MODE_BW_ALREADY_EXISTS = 2,
        CUI_ADD_MODE_STANDARD_ALREADY_EXISTS = 3,
        CUI_MODE_OUT_OF_MONITOR_RANGE = 4,
        CUI_PANEL_INDUCED_FILTER = 5,
        CUI_MODE_OUT_OF_BANDWIDTH_RANGE = 6,
        CUI_MODE_OUT_OF_MEMORY_RANGE = 7,
        CUI_INVALID_PARAMETER = 8
    }

    /// <summary>Timing algorithms in the order of the codes the custom-mode page sends.</summary>
    public enum _CUI_CUSTOM_MODE_TIMING_STD : uint
    {
        CUI_TIMING_STD_GTF = 0,
        CUI_TIMING_STD_CVT = 1,
        CUI_TIMING_STD_CVT_RB = 2,
        CUI_TIMING_STD_CEA861B = 3,
        CUI_TIMING_STD_CUSTOM = 4
    }

    /// <summary>Features the program asks the driver about.</summary>
    public enum CUI_FEATURE : uint
    {
        CUI_FEATURE_AUDIO = 0,
        CUI_FEATURE_DP_TOPOLOGY = 1,
        CUI_FEATURE_WIRELESS_DISPLAY = 2,
        CUI_FEATURE_OVERRIDE_SCALING = 4,
        CUI_FEATURE_CHIPSET_ABOVE_BDW = 5
    }

    /// <summary>The DisplayPort topology: branch devices (hubs) and the displays behind them.</summary>
    public struct CUI_DP_TOPOLOGY
    {
        public uint dwNumNodes;
        public CUI_DP_NODE[] Nodes;
    }

    public struct CUI_DP_NODE
    {
        /// <summary>Display id for a display node; 0 for a branch device.</summary>
        public uint dwDisplayId;
        public uint bIsBranch;
        /// <summary>Index of the parent node in Nodes; -1 for a node on the adapter's port.</summary>
        public int iParent;
        public byte[] RADAddress;
        public byte ucLinkCount;
    }

    public struct CUI_GET_CURRCONFIG_ARGS
    {
        public CUI_SYSTEM_TOPOLOGY systemTopology;
    }

    public struct CUI_SYSTEM_TOPOLOGY
    {
        public uint dwNumOfPaths;
        /// <summary>The driver's mode type (see DataHandlerClass.get_ModeTypeFromOpmode).</summary>
        public uint dwOpMode;
        public uint pinnedDisplayIndexMask;
        public CUI_COLLAGE_CONFIG collageConfig;
        public CUI_PATH_INFO[] pathInfo;
    }

    public struct CUI_COLLAGE_CONFIG
    {
        public uint dwEnableCollageMode;
        public uint dwCollageLayout;
        public uint dwEnableBezelCorrection;
        public _CUI_BEZEL_VALUES[] bezelValues;
    }

    public struct _CUI_BEZEL_VALUES
    {
        public uint dwHorizontal;
        public uint dwVertical;
    }

    public struct CUI_PATH_INFO
    {
        public uint dwTargetId;
        public uint dwSourceId;
        public CUI_IMP_ORDINAL eImpOrdinal;
        public CUI_MODE_INFO modeInfo;
        public int iLeft;
        public int iTop;
        public int iRight;
        public int iBottom;
        public _OVERRIDE_SCALING overrideScaling;
    }

    public struct CUI_MODE_INFO
    {
        public ushort wSourceX;
        public ushort wSourceY;
        public ushort wRefreshRate;
        /// <summary>Single-bit rotation: 8 = 0, 1 = 90, 2 = 180, 4 = 270 degrees.</summary>
        public ushort wRotation;
        public ushort wColorBPP;
        public _CUI_SCAN_LINE_ORDER bIsProgressive;
        public CUI_COMPENSATION stPreferredCompensation;
        public CUI_SYSTEM_COMPENSATION systemCompensation;
    }

    public struct CUI_SYSTEM_COMPENSATION
    {
        public CUI_COMPENSATION stCompensationCaps;
        public CUI_COMPENSATION stCurrentCompensation;
    }

    public struct CUI_COMPENSATION
    {
        /// <summary>Scaling bits: 1 centre, 2 full screen, 4 maintain aspect ratio, 8 custom, 64 maintain display scaling.</summary>
        public ushort wCompensation;
        public ushort wCustomX;
        public ushort wCustomY;
    }

    public struct CUI_SUPPORTED_CONFIG
    {
        public uint dwTotal;
        public uint dwAvailDev;
        public CUI_DEVICE_CONFIG[] DeviceConfig;
    }

    public struct CUI_DEVICE_CONFIG
    {
        public ushort dwOperatingMode;
        /// <summary>Target id of the display in each of the three slots; 0 means no display.</summary>
        public ushort[] DispDev;
    }

    public struct CUI_AVAILABLE_DISPLAYS
    {
        public uint dwTotalDisplays;
        public CUI_DISPLAY_DEVICE[] DisplayDevices;
    }

    public struct CUI_DISPLAY_DEVICE
    {
        public uint ulCUIID;
        public CUI_DISPLAY_TYPE eDisplayType;
    }

    public struct _CUI_DEVICE_INFO
    {
        public uint bIsMIPI;
        public CUI_VIDEO_MODE NativeMode;
    }

    public struct _CUI_CONNECTOR_INFO
    {
        public uint dwAttachedConnector;
    }

    public struct _CUI_ASPECT_OPTIONS
    {
        public CUI_VIDEO_MODE mode;
        public uint dwDeviceID;
        public uint dwOperatingMode;
        public uint dwCurrentAspectOption;
        public uint dwSupportedAspectOption;
        public uint dwPreferredAspectOption;
        public CUI_CUSTOM_SCALING customScalingX;
        public CUI_CUSTOM_SCALING customScalingY;
    }

    public struct CUI_VIDEO_MODE
    {
        public ushort vmHzRes;
        public ushort vmVtRes;
        public ushort vmPixelDepth;
        public ushort vmRefreshRate;
        public ushort InterlaceFlag;
    }

    /// <summary>The modes a display offers: one entry per resolution, refresh rate, scan order and depth.</summary>
    public struct CUI_MODE_LIST
    {
        public uint dwNumModes;
        public CUI_VIDEO_MODE[] Modes;
    }

    public struct CUI_CUSTOM_SCALING
    {
        public uint dwCustomActionCurrent;
    }

    public struct CUI_AVI_INFOFRAME
    {
        public uint dwDeviceID;
        public uint dwFlags;
        public uint bITContent;
        public uint dwAspectRatio;
        public uint dwQuantRange;
        public uint dwSupportedAspectRatios;
        public byte[] barInfo;
    }

    public struct _CUI_PROFILE_DATA
    {
        public _CUI_DISPLAY_PROFILE_INFO DisplayInfo;
        public CUI_AUDIO_PROFILE_INFO AudioInfo;
        public CUI_PROFILE_SETTINGS Settings;
    }

    public struct _CUI_DISPLAY_PROFILE_INFO
    {
        public CUI_SYSTEM_TOPOLOGY Topology;
        public _CUI_COLOR_INFO[] ColorInfo;
    }

    public struct _CUI_COLOR_INFO
    {
        public uint ulDeviceID;
        public int iBrightness;
        public int iContrast;
        public int iGamma;
    }

    public struct CUI_AUDIO_PROFILE_INFO
    {
        public CUI_DISPLAY_AUDIO_INFO DisplayAudio;
    }

    /// <summary>Audio state of the adapter's displays.</summary>
    public struct CUI_DISPLAY_AUDIO_INFO
    {
        public uint dwAudioConfig;
        public uint dwAudioPriority;
        public uint dwAudioDisplayNum;
        public uint dwAudioWtVideo;
        public uint[] dwAudioDisplayTopology;
        public uint dwAudioWoVideoSupport;
        public uint dwAudioWoVideoDefault;
        public uint dwAudioPolicyForClone;
        public uint dwAudioPolicyForEDS;
    }

    /// <summary>dwFeatureMask: feature data the profile holds (1 display, 2 colour, 8 audio);
    /// dwApproximatedMask: features whose data had to be approximated for this system.</summary>
    public struct CUI_PROFILE_SETTINGS
    {
        public uint dwFeatureMask;
        public uint dwApproximatedMask;
    }

    public struct _CUI_CUSTOM_MODE_DEVICE
    {
        public uint devId;
        public uint bIsBasicSupported;
        public uint bIsInterlaceSupported;
        public uint bSupported;
        public CUI_DISPLAY_TYPE dispType;
        public _CUI_CUSTOM_MODE_TIMING_STD[] SupportedStandards;
        public uint dwMinHActive;
        public uint dwMaxHActive;
        public uint dwMinVActive;
        public uint dwMaxVActive;
        public uint dwMinRR;
        public uint dwMaxRR;
        /// <summary>Largest pixel clock the device drives, in kHz.</summary>
        public uint dwMaxPixelClock;
    }

    public struct _CUI_CUSTOM_MODE_LIST
    {
        public uint dwTotalModes;
        public _CUI_BASIC_MODE[] Modelist;
    }

    public struct _CUI_BASIC_MODE
    {
        public uint dwHActive;
        public uint dwVActive;
        public uint dwHEffective;
        public uint dwVEffective;
        public uint dwRR;
        public uint dwColor;
        public uint dwUnderscan;
        public uint dwTimingAlgo;
        public int bScanType;
        public uint bIsValid;
    }

    public struct CUI_ADVANCED_MODE
    {
        public uint bIsValid;
        public uint dwHActive;
        public uint dwVActive;
        public uint dwHBackPorch;
        public uint dwHFrontPorch;
        public uint dwHSyncWidth;
        public uint dwVBackPorch;
        public uint dwVFrontPorch;
        public uint dwVSyncWidth;
        public uint dwHTotal;
        public uint dwVTotal;
        /// <summary>Horizontal scan rate in Hz.</summary>
        public uint dwHScanRate;
        /// <summary>Vertical refresh rate in Hz.</summary>
        public double dwVScanRate;
        /// <summary>Pixel clock in kHz.</summary>
        public uint dwPixelClock;
        public uint dwColor;
        public int bScanType;
        public int bHSyncPolarity;
        public int bVSyncPolarity;
    }

    public struct _CUI_ADD_CUSTOM_MODE
    {
        public uint dwFlag;
        public uint bForceModeAddition;
        public _CUI_BASIC_MODE BasicMode;
        public CUI_ADVANCED_MODE AdvMode;
        public CUI_ERROR_INFO ErrorInfo;
    }

    public struct CUI_ERROR_INFO
    {
        public CUIErrorCode extendedError;
    }
}

namespace igfxDHLib.DisplayConfig
{
    /// <summary>Which parts of an AVI info frame are valid.</summary>
    [Flags]
    public enum HDMI_AVI_FLAGS : uint
    {
        HAF_PAR_INFO_INCLUDED = 0x1,
        HAF_Q_RANGE_INFO_INCLUDED = 0x2,
        HAF_ITCONTENT_INCLUDED = 0x4
    }
}
