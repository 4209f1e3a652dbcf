using System;
using System.IO;
using System.Runtime.InteropServices;
using CS.Base.Doc;

namespace CSR
{
    /// <summary>
    /// Runs a team's AI: a native library loaded with kernel32's LoadLibrary, with one C export
    /// per call below, named after the call (cdecl; int arrays as int*, strings returned as
    /// const char*). A call whose export the library lacks does nothing and returns 0 or "";
    /// so does every call while no AI is loaded.
    /// </summary>
    public class AILoader
    {
        // "kernel32" without ".dll": Mono maps "kernel32.dll" to its own table, which lacks these.
        [DllImport("kernel32")]
        static extern IntPtr LoadLibrary(string file);
        [DllImport("kernel32")]
        static extern IntPtr GetProcAddress(IntPtr module, string name);
        [DllImport("kernel32")]
        static extern bool FreeLibrary(IntPtr module);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void IntsFn([In, Out] int[] data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Ints2Fn([In, Out] int[] a, [In, Out] int[] b);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int GetIntFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetIntFn(int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetStrFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Set3Fn(int a, int b, int c);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Set4Fn(int a, int b, int c, int d);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Get3Fn(ref int a, ref int b, ref int c);

        IntPtr _module = IntPtr.Zero;
        IntsFn _setSensorData, _getActuatorCommand, _setImgProcResults;
        Ints2Fn _imageProcess;
        GetIntFn _getGameID, _getTeleport, _getMySMS;
        SetIntFn _setGameID;
        GetStrFn _teamName, _getDebugInfo;
        Set3Fn _updateRobInfo, _setSuperObj;
        Set4Fn _updateObjectInfo;
        Get3Fn _getSuperObj;

        public AILoader()
        {
            // The robot copies the AI file into this folder before loading it.
            Directory.CreateDirectory(CSF.Get(CSFolder.Temp) + "CSR\\");
        }

        /// <summary>
        /// Loads the AI library; the caller unloads any loaded one first. False when the file can't
        /// be loaded.
        /// </summary>
        public bool LoadAI(string file)
        {
            _module = LoadLibrary(file);
            if (_module == IntPtr.Zero) return false;
            _setSensorData = Bind<IntsFn>("SetSensorData");
            _getActuatorCommand = Bind<IntsFn>("GetActuatorCommand");
            _setImgProcResults = Bind<IntsFn>("SetImgProcResults");
            _imageProcess = Bind<Ints2Fn>("gImageProcess");
            _getGameID = Bind<GetIntFn>("GetGameID");
            _getTeleport = Bind<GetIntFn>("gGetTeleport");
            _getMySMS = Bind<GetIntFn>("gGetMySMS");
            _setGameID = Bind<SetIntFn>("SetGameID");
            _teamName = Bind<GetStrFn>("TeamName");
            _getDebugInfo = Bind<GetStrFn>("GetDebugInfo");
            _updateRobInfo = Bind<Set3Fn>("gUpdateRobInfo");
            _setSuperObj = Bind<Set3Fn>("gSetSuperObj");
            _updateObjectInfo = Bind<Set4Fn>("gUpdateObjectInfo");
            _getSuperObj = Bind<Get3Fn>("gGetSuperObj");
            return true;
        }

        /// <summary>
        /// Frees the loaded AI library; the calls do nothing afterwards.
        /// </summary>
        public void UnLoadAI()
        {
            if (_module != IntPtr.Zero) FreeLibrary(_module);
            _module = IntPtr.Zero;
            _setSensorData = _getActuatorCommand = _setImgProcResults = null;
            _imageProcess = null;
            _getGameID = _getTeleport = _getMySMS = null;
            _setGameID = null;
            _teamName = _getDebugInfo = null;
            _updateRobInfo = _setSuperObj = null;
            _updateObjectInfo = null;
            _getSuperObj = null;
        }

        public string TeamName
        {
            get { return Str(_teamName); }
        }

        public void SetGameID(int id)
        {
            if (_setGameID != null)
                _setGameID(id);
        }
        public int GetGameID() { return _getGameID != null ? _getGameID() : 0; }
        public string GetDebugInfo() { return Str(_getDebugInfo); }
        public void SetSensorData(int[] data)
        {
            if (_setSensorData != null)
                _setSensorData(data);
        }
        /// <summary>
        /// The AI fills data, one command per actuator of the design.
        /// </summary>
        public void GetActuatorCommand(int[] data)
        {
            if (_getActuatorCommand != null)
                _getActuatorCommand(data);
        }
        public void SetImgProcResults(int[] results)
        {
            if (_setImgProcResults != null)
                _setImgProcResults(results);
        }
        /// <summary>
        /// pixels holds 320 * 240 values 0xRRGGBB; the AI writes into results (128 values).
        /// </summary>
        public void gImageProcess(int[] pixels, int[] results)
        {
            if (_imageProcess != null)
                _imageProcess(pixels, results);
        }
        public int gGetTeleport() { return _getTeleport != null ? _getTeleport() : 0; }
        public int gGetMySMS() { return _getMySMS != null ? _getMySMS() : 0; }
        public void gUpdateRobInfo(int sms, int x, int y)
        {
            if (_updateRobInfo != null)
                _updateRobInfo(sms, x, y);
        }
        public void gUpdateObjectInfo(int x, int y, int state, int duration)
        {
            if (_updateObjectInfo != null)
                _updateObjectInfo(x, y, state, duration);
        }
        public void gSetSuperObj(int x, int y, int num)
        {
            if (_setSuperObj != null)
                _setSuperObj(x, y, num);
        }
        public void gGetSuperObj(ref int x, ref int y, ref int num)
        {
            if (_getSuperObj != null)
                _getSuperObj(ref x, ref y, ref num);
        }

        T Bind<T>(string name) where T : class
        {
            IntPtr p = GetProcAddress(_module, name);
            return p == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<T>(p);
        }

        static string Str(GetStrFn fn)
        {
            IntPtr p = fn != null ? fn() : IntPtr.Zero;
            return p != IntPtr.Zero ? Marshal.PtrToStringAnsi(p) : "";
        }
    }
}
