// TransLayer and SysCfg are only named in using directives (ActivityInfoListener, AlertAudibleInfo,
// StorageInfo); no type of theirs is used, so each is declared here as an empty namespace.
namespace TransLayer { }
namespace SysCfg { }
