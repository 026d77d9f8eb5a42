/*
 * Holds one value of type T together with a completion flag. Only TrySetValue checks the flag and
 * also reports whether the stored value actually changed. The constructors, SetValue,
 * MarkCompleted and Reset write the value or the flag directly, with no checks.
 */
namespace Migration
{
    public class DeferredValue<T>
    {
        private T _value;
        private bool _isCompleted;

        public DeferredValue()
        {
            IsCompleted = false;
        }

        /// <summary>
        /// Storing an initial value does not complete it, so TrySetValue can still replace this
        /// value later.
        /// </summary>
        public DeferredValue(T value)
        {
            Value = value;
            IsCompleted = false;
        }

        public DeferredValue(T value, bool isCompleted)
        {
            Value = value;
            IsCompleted = isCompleted;
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set { _isCompleted = value; }
        }

        public void MarkCompleted()
        {
            IsCompleted = true;
        }

        /// <summary>
        /// Reset clears only the flag and keeps the current value.
        /// </summary>
        public void Reset()
        {
            IsCompleted = false;
        }

        /// <summary>
        /// SetValue writes even after MarkCompleted, unlike TrySetValue.
        /// </summary>
        public void SetValue(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns false and leaves Value untouched when completed or when the new value equals the
        /// current one. For example, with Value 5, TrySetValue(5) returns false and TrySetValue(6)
        /// stores 6 and returns true.
        /// </summary>
        public bool TrySetValue(T value)
        {
            if (IsCompleted)
            {
                return false;
            }
            // For a non-nullable value type T, these null comparisons are always false, so only
            // the Equals test below can reject an equal value.
            if (value == null && Value == null)
            {
                return false;
            }
            if (value != null && Value != null && value.Equals(Value))
            {
                return false;
            }
            Value = value;
            return true;
        }

        public override string ToString()
        {
            return $"Value: {Value}, Completed: {IsCompleted}";
        }
    }
}
