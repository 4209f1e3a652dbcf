// Stand-in for the Decentralized Software Services (DSS) and the simulation editor of Microsoft Robotics
// Developer Studio. Plain replacement so the library builds here: the two data attributes, the editor type
// named in [Editor], and the namespaces the library imports without using anything in them (each holds an
// internal placeholder so its `using` resolves).
using System;

namespace Microsoft.Dss.Core.Attributes
{
    /// <summary>
    /// Marks a class whose state DSS serializes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class DataContractAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property or field that belongs to the serialized state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DataMemberAttribute : Attribute
    {
    }
}

namespace Microsoft.Robotics.Simulation
{
    /// <summary>
    /// The simulation editor's property editor, named in [Editor] attributes.
    /// </summary>
    public class GenericObjectEditor
    {
    }
}

namespace Microsoft.Dss.Core
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Dss.Core.DsspHttp
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Dss.ServiceModel.Dssp
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Dss.ServiceModel.DsspServiceBase
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Dss.Services
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Dss.Services.SubscriptionManager
{
    internal class Placeholder
    {
    }
}

namespace W3C.Soap
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Robotics.Simulation.Math
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Robotics.Simulation.Actuators
{
    internal class Placeholder
    {
    }
}

namespace Microsoft.Robotics.Simulation.Sensors
{
    internal class Placeholder
    {
    }
}
