namespace SelveNor {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. The agent's other
    ///   texts in AgentStrings.resx are read by name through its localization (AgentUtils).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal static class AgentStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelveNor.AgentStrings", typeof(AgentStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor could not start:
        ///
        ///{0}.
        /// </summary>
        internal static string UnableToStart {
            get {
                return ResourceManager.GetString("UnableToStart");
            }
        }
    }
}
