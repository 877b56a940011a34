// Stand-in for the eDocument forms server (eDocument.dll): namespaces of the host that the library's
// files name in using lines without using any of their types. Each holds a marker so that it exists.
namespace eDocument { internal static class NamespaceMarker { } }
namespace eDocument.Integration { internal static class NamespaceMarker { } }
namespace eDocument.Integration.Prefill.WSO2 { internal static class NamespaceMarker { } }
namespace eDocument.Integration.Prefill.DataManagement { internal static class NamespaceMarker { } }
namespace eDocument.Core.Common { internal static class NamespaceMarker { } }
namespace eDocument.Core.Extensions { internal static class NamespaceMarker { } }
namespace eDocument.Core.Logic { internal static class NamespaceMarker { } }
namespace eDocument.Core.Help { internal static class NamespaceMarker { } }
namespace eDocument.Core.DataManagement { internal static class NamespaceMarker { } }
namespace eDocument.Core.Data { internal static class NamespaceMarker { } }
namespace eDocument.Core.Cache { internal static class NamespaceMarker { } }
namespace eDocument.Base.OrganizationManagement.AS { internal static class NamespaceMarker { } }
namespace eDocument.Services.Addin.Controls { internal static class NamespaceMarker { } }
namespace eDocument.DocPoint.Klargjor { internal static class NamespaceMarker { } }
namespace eDocument.Common.Logging { internal static class NamespaceMarker { } }
namespace eDocument.ObjectPicker { internal static class NamespaceMarker { } }
