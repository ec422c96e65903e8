/*
 * Exposes one lazily created, shared CrashReporting instance through Provider; the type holds no
 * state.
 */
using System;

namespace Zalraria.Utils
{
    public sealed class CrashReporting
    {
        static readonly Lazy<CrashReporting> provider = new Lazy<CrashReporting>(() => { return new CrashReporting(); });
        public static CrashReporting Provider { get { return provider.Value; } }

        public CrashReporting() { }
    }
}
