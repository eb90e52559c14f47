/*
 * Lets callers start, cancel and watch activity conversions by forwarding each request to the
 * injected IAtlasPort. On each conversion the port receives the app manager, the manager's root
 * project and this object's two events as progress and completion callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AppManager;
using Net = PelteMex.Rubicon;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
    [RubiconObjectProxyable]
    public sealed class ActivityConverterInterface : IDisposable
    {
        public event ConvertActivityProgressHandler ConvertActivityProgress;
        public event ConvertActivityCompletionHandler ConvertActivityCompletion;

        private readonly Net.AppManager.AppMngr _appMngr;
        private readonly MpsManager _manager;
        private readonly IAtlasPort _atlasPort;

        public ActivityConverterInterface(Net.AppManager.AppMngr appMngr, MpsManager manager, IAtlasPort atlasPort)
        {
            _appMngr = appMngr;
            _manager = manager;
            _atlasPort = atlasPort;
        }
       
        public void ConvertActivity(string file)
        {
            // The event fields are read at this moment. The port therefore gets only the handlers
            // subscribed now, or null if there are none, and handlers added later do not reach a
            // conversion already started.
            _atlasPort.ConvertActivity(file, _appMngr, _manager.RootProject, ConvertActivityProgress, ConvertActivityCompletion);
        }

        public void CancelConvertActivity()
        {
            _atlasPort.Cancel();
        }

        public List<FontSubstitution> GetFontSubstitutions()
        {
            // ToList copies the port's sequence into a new list on every call.
            return _atlasPort.GetFontSubstitutions().ToList();
        }

        public void Dispose()
        {
            // Clearing both events drops the references to subscribers. It does not cancel a
            // running conversion; only CancelConvertActivity asks the port to stop.
            ConvertActivityProgress = null;
            ConvertActivityCompletion = null;
        }
    }
}
