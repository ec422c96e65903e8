/*
 * Marked Preserve and names the Akavache SQLite blob cache type through typeof, so that type stays
 * referenced from this assembly.
 */
using System;
using Android.Runtime;
using Akavache.Sqlite3;
using Akavache;

[assembly: Preserve]

namespace Zalraria.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
}
