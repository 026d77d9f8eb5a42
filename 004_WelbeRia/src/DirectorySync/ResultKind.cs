/*
 * Six ordinal result kinds, valued 0 to 5 in declaration order.
 */
namespace DirectorySync {
    public enum ResultKind {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
        Sixth,
    }
}
