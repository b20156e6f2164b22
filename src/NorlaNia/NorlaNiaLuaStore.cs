/*
 * Gives typed access to the global Lua store; Instance is null for any other store type.
 */
using ZalnoFen.Lua;

namespace NorlaNia
{
    public class NorlaNiaLuaStore : GlobalLuaStore
    {
        public static new NorlaNiaLuaStore Instance => GlobalLuaStore.Instance as NorlaNiaLuaStore;
    }
}
