using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace ScriptBridge
{
    internal class LuaBridge
    {
        internal delegate void LogHandler(string message);

        private readonly LuaState state;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LuaBridge(LogHandler log)
        {
            state = new LuaState(log);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LuaState GetLuaState()
        {
            return state;
        }

        internal class LuaState
        {
            private readonly Script script;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LuaState(LogHandler log)
            {
                // This policy is process-wide: CLR types are registered on first use, so objects
                // handed to scripts need no explicit registration.
                UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
                script = new Script();
                // Script print output is routed to the supplied log handler.
                script.Options.DebugPrint = message => log(message);
                // Each control type is exposed as a global under its short name, giving scripts
                // access to its static members.
                foreach (Type type in new Type[] { typeof(Panel), typeof(Label), typeof(TextBox), typeof(CheckBox), typeof(Button) })
                    script.Globals[type.Name] = UserData.CreateStatic(type);
            }

            public object this[string name]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return script.Globals[name]; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { script.Globals[name] = value; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public object[] DoString(string chunk)
            {
                DynValue result = script.DoString(chunk);
                // A single result becomes a one-element array, and a tuple is flattened into one
                // entry per value.
                if (result.Type != DataType.Tuple)
                    return new object[] { result.ToObject() };
                object[] values = new object[result.Tuple.Length];
                for (int i = 0; i < values.Length; i++)
                    values[i] = result.Tuple[i].ToObject();
                return values;
            }
        }
    }
}
