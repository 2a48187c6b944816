// Stands in for WMI's System.Management.Instrumentation: the attributes the data layer puts on the
// classes it would publish to WMI. They mark the classes and change nothing here.
using System;

namespace System.Management.Instrumentation
{
    public enum InstrumentationType
    {
        Instance = 0,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class InstrumentationClassAttribute : Attribute
    {
        public InstrumentationClassAttribute(InstrumentationType instrumentationType)
        {
            InstrumentationType = instrumentationType;
        }

        public InstrumentationType InstrumentationType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class IgnoreMemberAttribute : Attribute
    {
    }
}
