namespace ContactSync {
    class SyncPlaceholder {
    }
}
