/*
 * Loads plugin configuration files in the background, one ScriptPlugin per file. LoadAll collects
 * the files matching two search patterns in the data folder, attaches a caller-supplied callback
 * and completion handler to each, and hands the list to the base loader with a timeout. Create
 * starts a single file the same way but without a callback. When the loader runs Load, a file
 * whose path setting reads true is skipped, and a disabled config is marked so. Otherwise the
 * config goes to the callback, whose return value is kept as the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BackgroundLoading;
using DataPaths;
using PluginConfiguration;

namespace ScriptPlugins {
    internal partial class ScriptPlugin : AsyncLoader<ScriptPlugin> {
        private event ScriptCallback ScriptReady;
        private string filePath;
        private PluginConfig config;
        /// <summary>
        /// Holds the callback's return value; it stays null if there is no subscriber or the load
        /// stopped early.
        /// </summary>
        private Object result;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ScriptPlugin(String path) {
            filePath = path;
        }

        #region public methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Boolean TryValidatePath(Object path) {
            try {
                return DataPathProvider.Instance().ReadBoolSetting((String)path);
            } catch (Exception e) {
                AsyncLoader<ScriptPlugin>.Log(String.Concat(ResourceStrings.StringLookup.GetString2(19974), (String)path, ResourceStrings.StringLookup.GetString2(362), e.Message));
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ScriptPlugin Create(Object path) {
            // Shared loader state is reset before starting. Failures from the constructor or
            // StartLoader are swallowed, so the caller may get null or a script that never
            // started.
            AsyncLoader<ScriptPlugin>.ResetState();
            ScriptPlugin script = null;
            try {
                script = new ScriptPlugin((String)path);
                AsyncLoader<ScriptPlugin>.StartLoader(script);
            } catch {
            }
            return script;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void LoadAll(Int32 timeoutSeconds, AsyncLoader<ScriptPlugin>.LoadCompletedHandler onLoadComplete, Object callback) {
            AsyncLoader<ScriptPlugin>.ResetState();
            List<AsyncLoader<ScriptPlugin>> scripts = new List<AsyncLoader<ScriptPlugin>>();
            // The finally block makes sure LoadBatch always runs. If folder setup throws, the
            // batch gets whatever was added so far, for example zero scripts when
            // EnsureCacheFolder fails.
            try {
                try {
                    DataPathProvider.Instance().EnsureDataFolder();
                    DataPathProvider.Instance().EnsureCacheFolder();

                    String folder = DataPathProvider.Instance().GetDataFolder();
                    if (Directory.Exists(folder)) {
                        String[] scriptFiles = Directory.GetFiles(folder, ResourceStrings.StringLookup.GetString2(20068));
                        String[] compiledFiles = Directory.GetFiles(folder, ResourceStrings.StringLookup.GetString2(20082));
                        // Files matching the first pattern come first, followed by those matching
                        // the second.
                        String[] files = new String[scriptFiles.Length + compiledFiles.Length];
                        Array.Copy(scriptFiles, files, scriptFiles.Length);
                        Array.Copy(compiledFiles, 0, files, scriptFiles.Length, compiledFiles.Length);

                        foreach (String file in files) {
                            ScriptPlugin script = new ScriptPlugin(file);
                            // The callback is cast here, so an argument that is not a
                            // ScriptCallback throws. That stops the loop, and the scripts added so
                            // far are still batched.
                            script.ScriptReady += (ScriptCallback)callback;
                            script.OnLoadComplete += onLoadComplete;
                            scripts.Add(script);
                        }
                    }
                } catch (Exception ex) {
                    AsyncLoader<ScriptPlugin>.Log(String.Concat(ResourceStrings.StringLookup.GetString2(19378), ex.Message));
                }
            } finally {
                AsyncLoader<ScriptPlugin>.LoadBatch(scripts, timeoutSeconds);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public String GetFilePath() {
            return filePath;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PluginConfig GetScript() {
            return config;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Object GetResult() {
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Load() {
            try {
                // The setting is checked before the file is parsed, so a skipped file is never
                // opened as a config.
                if (TryValidatePath(filePath)) {
                    FinishLoad(LoadState.Skipped, null);
                    return;
                }

                config = new PluginConfig(filePath);
                if (!config.Info.Enabled) {
                    FinishLoad(LoadState.Disabled, null);
                    return;
                }

                // Without a subscriber the script still finishes as Loaded, with a null result.
                if (ScriptReady != null)
                    result = ScriptReady(config);
                FinishLoad(LoadState.Loaded, null);
            } catch (Exception ex) {
                // Any exception, including one thrown by the callback, ends the load as Failed and
                // passes the exception on.
                FinishLoad(LoadState.Failed, ex);
            }
        }

        #endregion public methods

        internal delegate Object ScriptCallback(PluginConfig script);
    }
}
