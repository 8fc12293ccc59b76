// Stand-in for Windows.Foundation, Windows.Foundation.Collections and Windows.Foundation.Metadata:
// the types and attributes that the components name, and a type look-up among these stand-ins.
using System;
using System.Collections.Generic;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IStringable
    {
        string ToString();
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// The message of an app service request or response.
    /// </summary>
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.Foundation.Metadata
{
    public enum MarshalingType
    {
        None,
        Agile,
        Standard
    }

    public enum ThreadingModel
    {
        STA,
        MTA,
        Both
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MarshalingBehaviorAttribute : Attribute
    {
        public MarshalingBehaviorAttribute(MarshalingType behavior)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ThreadingAttribute : Attribute
    {
        public ThreadingAttribute(ThreadingModel model)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute
    {
        public StaticAttribute(Type type, uint version)
        {
        }
    }

    public static class ApiInformation
    {
        /// <summary>
        /// True when a stand-in of that Windows type is present on this device.
        /// </summary>
        public static bool IsTypePresent(string typeName)
        {
            return typeof(ApiInformation).Assembly.GetType(typeName) != null;
        }
    }
}

namespace Windows.Phone.UI.Input
{
    /// <summary>
    /// Present because the stand-in device is a phone.
    /// </summary>
    public static class HardwareButtons
    {
    }
}
