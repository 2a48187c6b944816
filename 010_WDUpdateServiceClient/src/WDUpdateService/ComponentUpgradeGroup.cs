namespace WDUpdateService
{
    using System.Runtime.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [KnownType(typeof(ComponentRelease))]
    [DataContractAttribute(Name="ComponentUpgradeGroup", Namespace="http://schemas.datacontract.org/2004/07/WDUpdateService")]
    public class ComponentUpgradeGroup : ComponentUpgradeBase {
        
    }
}
