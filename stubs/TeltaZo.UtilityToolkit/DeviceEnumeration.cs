// Stand-in for TeltaZo.UtilityToolkit (outside utility library): the Direct3D device-enumeration
// helpers. There is no graphics adapter here, so an enumeration finds no adapters.
using System.Collections;
using SlimDX.Direct3D9;

namespace TeltaZo.UtilityToolkit
{
    /// <summary>Implemented by a window that creates a device, to accept devices and adjust settings.</summary>
    public interface IDeviceCreation
    {
        bool IsDeviceAcceptable(Capabilities caps, Format adapterFormat, Format backBufferFormat, bool windowed);

        void ModifyDeviceSettings(DeviceSettings settings, Capabilities caps);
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

    /// <summary>The adapters found by the last enumeration.</summary>
    public static class Enumeration
    {
        private static readonly ArrayList s_adapters = new ArrayList();

        public static ArrayList AdapterInformationList
        {
            get { return s_adapters; }
        }

        /// <summary>Lists the adapters with the devices the caller accepts; there are none here.</summary>
        public static void Enumerate(IDeviceCreation acceptDevice)
        {
            s_adapters.Clear();
        }

        /// <summary>The adapter with the given ordinal, or null.</summary>
        public static EnumAdapterInformation GetAdapterInformation(int adapterOrdinal)
        {
            foreach (EnumAdapterInformation adapter in s_adapters)
            {
                if (adapter.AdapterOrdinal == adapterOrdinal)
                {
                    return adapter;
                }
            }
            return null;
        }
    }

    /// <summary>Bit counts of surface formats.</summary>
    public static class ManagedUtility
    {
        /// <summary>Bits per colour channel of a back-buffer or display format.</summary>
        public static uint GetColorChannelBits(Format format)
        {
            switch (format.ToString())
            {
                case "R8G8B8":
                case "A8R8G8B8":
                case "X8R8G8B8":
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>Depth bits of a depth-stencil format.</summary>
        public static uint GetDepthBits(Format format)
        {
            switch (format.ToString())
            {
                case "D16":
                    return 16;
                case "D15S1":
                    return 15;
                case "D24X8":
                case "D24S8":
                case "D24X4S4":
                    return 24;
                case "D32":
                    return 32;
                default:
                    return 0;
            }
        }

        /// <summary>Stencil bits of a depth-stencil format.</summary>
        public static uint GetStencilBits(Format format)
        {
            switch (format.ToString())
            {
                case "D15S1":
                    return 1;
                case "D24X4S4":
                    return 4;
                case "D24S8":
                    return 8;
                default:
                    return 0;
            }
        }
    }
}
