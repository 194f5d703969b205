// Stand-in for the instrument's application framework, which is not to be had here: only the
// members that the mode calls, plus the few that the instrument (or example/) uses to call it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI.Scpi;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Base of every mode; the instrument calls Start when the mode is selected and Stop when it is left.
    /// </summary>
    public abstract class ApplicationBase : IApplication
    {
        protected ScpiTree _scpiTree;

        public IApplicationInfo ApplicationInfo { get; private set; }

        public virtual void Initialize(IApplicationInfo appInfo, string measName)
        {
            ApplicationInfo = appInfo;
        }

        /// <summary>
        /// Hands the instrument's SCPI tree to the mode.
        /// </summary>
        public void PostInitialize()
        {
            AddScpi(new ScpiTree());
        }

        public void Start()
        {
            DoStart();
        }

        public void Stop()
        {
            DoStop();
        }

        protected virtual void DoStart()
        {
        }

        protected virtual void DoStop()
        {
        }

        protected virtual void AddScpi(ScpiTree theTree)
        {
        }

        public virtual void Preset(bool ieee)
        {
        }

        public virtual void PresetDataObjects(IDataDictionary dictionary, Serialize.SaveRecallType type)
        {
        }
    }

    public class InstrumentStyle
    {
    }
}

namespace Agilent.SA.Application.Controls
{
    /// <summary>
    /// A mode's screen; the instrument hands each key press to the active view through ProcessKeys.
    /// </summary>
    public class ApplicationView : UserControl
    {
        public ApplicationView()
        {
        }

        public ApplicationView(InstrumentStyle theStyle, IApplication theApp)
        {
        }

        public void ProcessKeys(Keys keys)
        {
            InternalProcessKeys(keys);
        }

        /// <summary>
        /// The instrument's own key handling: prints the key that reached it.
        /// </summary>
        protected virtual void InternalProcessKeys(Keys e)
        {
            Console.WriteLine(e);
        }
    }
}

namespace Agilent.SA.InstInterfaces
{
    public interface IApplication
    {
        IApplicationInfo ApplicationInfo { get; }
    }

    public interface IApplicationInfo
    {
        string Title { get; }
        string ExternalModule { get; }
    }

    public interface IApplicationContainer
    {
        IApplicationInfo CurrentApplicationInfo { get; }
    }

    public interface IDataDictionary
    {
    }

    public class ApplicationInfo : IApplicationInfo
    {
        public string Title { get; set; }
        public string ExternalModule { get; set; }
    }

    public class ApplicationContainer : IApplicationContainer
    {
        public IApplicationInfo CurrentApplicationInfo { get; set; }
    }

    /// <summary>
    /// The instrument's services by type; GetService gives null where none is registered.
    /// </summary>
    public static class InstrumentServiceProvider
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void AddService<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            _services.TryGetValue(typeof(T), out service);
            return service as T;
        }
    }
}

namespace Agilent.SA.Web
{
    public enum KeyType
    {
        CENTER
    }

    public interface IFrontPanel
    {
        void KeyEntry(KeyType key);
    }

    /// <summary>
    /// The instrument's front panel: prints each key entry.
    /// </summary>
    public class FrontPanel : IFrontPanel
    {
        public void KeyEntry(KeyType key)
        {
            Console.WriteLine("KeyEntry(" + key + ")");
        }
    }
}

namespace Agilent.SA.Serialize
{
    public enum SaveRecallType
    {
    }
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    public class ScpiTree
    {
    }
}
