// Stand-in for UNET's NetworkBehaviour (UnityEngine.Networking): no weaver; the network tick calls SyncVar hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking
{
    /// <summary>A behaviour the server spawns; server and local client share it.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<(FieldInfo Field, MethodInfo Hook)>> _hooks = new Dictionary<Type, List<(FieldInfo Field, MethodInfo Hook)>>();

        internal bool spawned, clientStarted, localPlayer;
        readonly Dictionary<FieldInfo, object> _seen = new Dictionary<FieldInfo, object>();

        /// <summary>Takes the SyncVars' first values, so that a change made before the spawn (on a host, through the
        /// weaver's setter) still reaches its hook.</summary>
        public NetworkBehaviour()
        {
            Snapshot();
        }

        /// <summary>True once spawned on a running server.</summary>
        public bool isServer { get { return spawned && NetworkServer.active; } }

        /// <summary>True once started on the local client.</summary>
        public bool isClient { get { return clientStarted && NetworkClient.active; } }

        /// <summary>True on the local client's player object.</summary>
        public bool isLocalPlayer { get { return localPlayer; } }

        /// <summary>The SyncVars set through SetSyncVar.</summary>
        protected uint syncVarDirtyBits { get; private set; }

        /// <summary>Set by weaver-style setters while they run a hook.</summary>
        protected bool syncVarHookGuard { get; set; }

        /// <summary>Called when the server spawns the object.</summary>
        public virtual void OnStartServer() { }

        /// <summary>Called when the object starts on the local client.</summary>
        public virtual void OnStartClient() { }

        /// <summary>Called on the local client's player object.</summary>
        public virtual void OnStartLocalPlayer() { }

        /// <summary>Writes the synced state.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }

        /// <summary>Reads the synced state.</summary>
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        /// <summary>Assigns a SyncVar, marks it dirty and as seen (its hook is the caller's business).</summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!Equals(value, fieldValue))
            {
                fieldValue = value;
                syncVarDirtyBits |= dirtyBit;
            }
            foreach (var h in Hooks(GetType()))
                if (h.Field.FieldType == typeof(T) && Unsafe.AreSame(ref fieldValue, ref __refvalue(TypedReference.MakeTypedReference(this, new[] { h.Field }), T)))
                    _seen[h.Field] = value;
        }

        internal void Snapshot()
        {
            foreach (var h in Hooks(GetType()))
                _seen[h.Field] = h.Field.GetValue(this);
        }

        internal void CheckHooks()
        {
            foreach (var h in Hooks(GetType()))
            {
                var value = h.Field.GetValue(this);
                if (Equals(value, _seen[h.Field]))
                    continue;
                _seen[h.Field] = value;
                if (isClient)
                    h.Hook.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null);
            }
        }

        static List<(FieldInfo Field, MethodInfo Hook)> Hooks(Type type)
        {
            List<(FieldInfo Field, MethodInfo Hook)> list;
            if (_hooks.TryGetValue(type, out list))
                return list;
            list = new List<(FieldInfo Field, MethodInfo Hook)>();
            for (var t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                {
                    var hook = f.GetCustomAttribute<SyncVarAttribute>()?.hook;
                    if (string.IsNullOrEmpty(hook))
                        continue;
                    var m = HookMethod(type, hook);
                    if (m != null)
                        list.Add((f, m));
                }
            return _hooks[type] = list;
        }

        static MethodInfo HookMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethods(Members).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
                if (m != null)
                    return m;
            }
            return null;
        }
    }
}
