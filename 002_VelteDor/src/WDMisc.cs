/*
 * Declares integer enums for a machine's domain role, a model identity and a hardware platform.
 * Each enum is numbered consecutively from zero, and the model and platform enums reserve zero for
 * an unknown value.
 */
namespace VelteDor
{
    public enum DomainRoleEnum : int
    {
        StandaloneWorkstation = 0,
        MemberWorkstation,
        StandaloneServer,
        MemberServer,
        BackupDomainController,
        PrimaryDomainController,
    };

    public enum WD_MODEL_IDENTITY : int
    {
        MODEL_UNKNOWN = 0,
        MODEL_DS5100,
        MODEL_DS6100,
        MODEL_DS4200,
    };

    public enum WD_MODEL_PLATFORM : int
    {
        PLATFORM_UNKNOWN = 0,
        PLATFORM_REDHAWK,
        PLATFORM_INFINITY,
        WD_PLATFORM_IAMS,
    };
}
