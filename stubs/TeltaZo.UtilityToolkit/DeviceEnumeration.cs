// Stand-in for TeltaZo.UtilityToolkit (outside utility library): the Direct3D device-enumeration
// helpers. There is no graphics adapter here, so an enumeration finds no adapters.
using System.Collections;
using SlimDX.Direct3D9;

namespace TeltaZo.UtilityToolkit
{
    /// <summary>Implemented by a window that creates a device; with no adapters the enumeration asks it nothing.</summary>
    public interface IDeviceCreation
    {
    }

    /// <summary>The settings a device is created with.</summary>
    public class DeviceSettings
    {
        public int AdapterOrdinal;
        public DeviceType DeviceType;
        public Format AdapterFormat;
        public CreateFlags BehaviorFlags;
        public PresentParameters presentParams;
    }

    /// <summary>How a setting of the requested DeviceSettings is matched.</summary>
    public enum MatchType
    {
        IgnoreInput,
        PreserveInput,
        ClosestToInput,
    }

    public struct MatchOptions
    {
        public MatchType AdapterOrdinal;
        public MatchType DeviceType;
        public MatchType Windowed;
        public MatchType AdapterFormat;
        public MatchType VertexProcessing;
        public MatchType Resolution;
        public MatchType BackBufferFormat;
        public MatchType BackBufferCount;
        public MatchType MultiSample;
        public MatchType SwapEffect;
        public MatchType DepthFormat;
        public MatchType StencilFormat;
        public MatchType PresentFlags;
        public MatchType RefreshRate;
        public MatchType PresentInterval;
    }

    /// <summary>An adapter: its display modes and its devices.</summary>
    public class EnumAdapterInformation
    {
        public int AdapterOrdinal;
        public ArrayList displayModeList = new ArrayList();
        public ArrayList deviceInfoList = new ArrayList();
    }

    /// <summary>A device type of an adapter: its capabilities and usable setting combinations.</summary>
    public class EnumDeviceInformation
    {
        public Capabilities Caps;
        public ArrayList deviceSettingsList = new ArrayList();
    }

    /// <summary>One usable combination of adapter, device type, formats and window mode.</summary>
    public class EnumDeviceSettingsCombo
    {
        public int AdapterOrdinal;
        public DeviceType DeviceType;
        public Format AdapterFormat;
        public Format BackBufferFormat;
        public bool IsWindowed;
        public EnumAdapterInformation adapterInformation;
        public EnumDeviceInformation deviceInformation;
        public ArrayList depthStencilFormatList = new ArrayList();
        public ArrayList multiSampleTypeList = new ArrayList();
        public ArrayList multiSampleQualityList = new ArrayList();
        public ArrayList presentIntervalList = new ArrayList();
    }

    /// <summary>The adapters found by the last enumeration: there are none here.</summary>
    public static class Enumeration
    {
        public static ArrayList AdapterInformationList { get; } = new ArrayList();

        /// <summary>Lists the adapters with the devices the caller accepts; there are none here.</summary>
        public static void Enumerate(IDeviceCreation acceptDevice)
        {
        }

        /// <summary>The adapter with the given ordinal: null, as there are none.</summary>
        public static EnumAdapterInformation GetAdapterInformation(int adapterOrdinal)
        {
            return null;
        }
    }

    /// <summary>Bit counts of surface formats.</summary>
    public static class ManagedUtility
    {
        /// <summary>Bits per colour channel of a back-buffer or display format.</summary>
        public static uint GetColorChannelBits(Format format)
        {
            switch (format)
            {
                case Format.R8G8B8:
                case Format.X8R8G8B8:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>Depth bits of a depth-stencil format.</summary>
        public static uint GetDepthBits(Format format)
        {
            switch (format)
            {
                case Format.D16:
                    return 16;
                case Format.D15S1:
                    return 15;
                case Format.D24X8:
                case Format.D24S8:
                case Format.D24X4S4:
                    return 24;
                case Format.D32:
                    return 32;
                default:
                    return 0;
            }
        }

        /// <summary>Stencil bits of a depth-stencil format.</summary>
        public static uint GetStencilBits(Format format)
        {
            switch (format)
            {
                case Format.D15S1:
                    return 1;
                case Format.D24X4S4:
                    return 4;
                case Format.D24S8:
                    return 8;
                default:
                    return 0;
            }
        }
    }
}
