/*
 * Declares an empty class with no members, state or behavior.
 */
namespace ContactSync {
    class SyncPlaceholder {
    }
}
