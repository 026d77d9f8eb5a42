/*
 * ImportWarning is an immutable description and detail message, with an optional exception
 * attached. CreateSubscriptionRequest adds an existing subscription ID, an optional UTC expiry and
 * a tenant GUID to SubscriptionBase. It follows the record pattern: a copy constructor used by
 * Clone, member-wise value equality, a matching hash code, and a ToString built from
 * AppendMembers. Equality and formatting both hand off to the base class first, then handle the
 * three fields declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DirectorySync
{
    /// <summary>
    /// All three fields are readonly and set only in a constructor, so a warning cannot change
    /// after it is created.
    /// </summary>
    public class ImportWarning
    {
        private readonly string _description;
        public string Description
        {
            get { return _description; }
        }
        private readonly string _detail;
        public string Detail
        {
            get { return _detail; }
        }
        private readonly System.Exception _exception;
        public System.Exception Exception
        {
            get { return _exception; }
        }
        public ImportWarning(string description, string detail)
        {
            _description = description;
            _detail = detail;
        }
        /// <summary>
        /// The exception's Message becomes Detail, and the exception itself is kept. A null
        /// exception throws at the Message access. The other constructor leaves Exception null.
        /// </summary>
        public ImportWarning(string description, System.Exception exception)
        {
            _description = description;
            _detail = exception.Message;
            _exception = exception;
        }
    }

    public class CreateSubscriptionRequest : SubscriptionBase, System.IEquatable<CreateSubscriptionRequest>
    {
		private readonly string _existingSubscriptionId;
        public string ExistingSubscriptionId
        {
            get
            {
                return _existingSubscriptionId;
            }
            // Init accessors allow assignment only in a constructor or an object initializer.
            init
            {
                _existingSubscriptionId = value;
            }
        }
		private readonly System.Nullable<System.DateTime> _subscriptionExpirationDateTimeUtc;
        public System.Nullable<System.DateTime> SubscriptionExpirationDateTimeUtc
        {
            get
            {
                return _subscriptionExpirationDateTimeUtc;
            }
            init
            {
                _subscriptionExpirationDateTimeUtc = value;
            }
        }
		private readonly System.Guid _pspTenantId;
        public System.Guid PspTenantId
        {
            get
            {
                return _pspTenantId;
            }
            init
            {
                _pspTenantId = value;
            }
        }
        /// <summary>
        /// The existing subscription ID and the expiry both default to null when omitted.
        /// </summary>
        public CreateSubscriptionRequest(System.Guid id, System.Guid ownerId, string resource, System.Guid pspTenantId, string existingSubscriptionId = default, System.Nullable<System.DateTime> subscriptionExpirationDateTimeUtc = default) : base(id, ownerId, resource)
        {
            ExistingSubscriptionId = existingSubscriptionId;
            SubscriptionExpirationDateTimeUtc = subscriptionExpirationDateTimeUtc;
            PspTenantId = pspTenantId;
        }
        /// <summary>
        /// Used by Clone to copy fields directly. The base copy constructor copies the inherited
        /// members.
        /// </summary>
        protected CreateSubscriptionRequest(CreateSubscriptionRequest original) : base((SubscriptionBase)original)
        {
            _existingSubscriptionId = original._existingSubscriptionId;
            _subscriptionExpirationDateTimeUtc = original._subscriptionExpirationDateTimeUtc;
            _pspTenantId = original._pspTenantId;
        }
        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(CreateSubscriptionRequest);
            }
        }
        /// <summary>
        /// Produces text like "CreateSubscriptionRequest { &lt;base members&gt;,
        /// ExistingSubscriptionId = x, SubscriptionExpirationDateTimeUtc = ..., PspTenantId = ...
        /// }". Because AppendMembers always returns true here, the space before '}' is always
        /// written.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("CreateSubscriptionRequest");
            builder.Append(" { ");
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }
        protected override bool AppendMembers(System.Text.StringBuilder builder)
        {
            // Base members are written first, and the comma separator is added only when the base
            // reports that it wrote something.
            if (base.AppendMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("ExistingSubscriptionId = ");
            // Appending a null object adds nothing, and a null expiry's ToString() gives an empty
            // string, so missing values show as blank after "=".
            builder.Append((object)ExistingSubscriptionId);
            builder.Append(", SubscriptionExpirationDateTimeUtc = ");
            builder.Append((SubscriptionExpirationDateTimeUtc).ToString());
            builder.Append(", PspTenantId = ");
            builder.Append((PspTenantId).ToString());
            return true;
        }
        public static bool operator !=(CreateSubscriptionRequest left, CreateSubscriptionRequest right)
        {
            return !(left == right);
        }
        /// <summary>
        /// Compares references first, so two nulls are equal and a null left operand with a
        /// non-null right is unequal. Otherwise the comparison goes to Equals.
        /// </summary>
        public static bool operator ==(CreateSubscriptionRequest left, CreateSubscriptionRequest right)
        {
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }
        public override int GetHashCode()
        {
            // Starts from the base hash and, for each of the three fields, multiplies by
            // -1521134295 and adds that field's default hash. The fields are the same ones Equals
            // compares, so equal instances get equal hashes. Overflow wraps in the default
            // unchecked context.
            return (((((((base.GetHashCode()) * (-1521134295)) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_existingSubscriptionId)) * (-1521134295)) + System.Collections.Generic.EqualityComparer<System.Nullable<System.DateTime>>.Default.GetHashCode(_subscriptionExpirationDateTimeUtc)) * (-1521134295)) + System.Collections.Generic.EqualityComparer<System.Guid>.Default.GetHashCode(_pspTenantId));
        }
        public override bool Equals(object obj)
        {
            // An object of another type casts to null and goes to the typed Equals with null.
            return Equals(obj as CreateSubscriptionRequest);
        }
        public sealed override bool Equals(SubscriptionBase other)
        {
            // The virtual call to Equals(object) lands in the override above, so a
            // SubscriptionBase that is not a CreateSubscriptionRequest is compared as null.
            return ((object)this).Equals(other as CreateSubscriptionRequest);
        }
        /// <summary>
        /// A same-reference check short-circuits first. After that, base members are compared, then
        /// each field is compared with its default equality comparer, stopping at the first
        /// difference.
        /// </summary>
        public virtual bool Equals(CreateSubscriptionRequest other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return base.Equals(other)
                   && System.Collections.Generic.EqualityComparer<string>.Default.Equals(_existingSubscriptionId, other._existingSubscriptionId)
                   && System.Collections.Generic.EqualityComparer<System.Nullable<System.DateTime>>.Default.Equals(_subscriptionExpirationDateTimeUtc, other._subscriptionExpirationDateTimeUtc)
                   && System.Collections.Generic.EqualityComparer<System.Guid>.Default.Equals(_pspTenantId, other._pspTenantId);
        }
        /// <summary>
        /// The return type is covariant, and the copy is shallow: strings and values are copied by
        /// the copy constructor.
        /// </summary>
        public override CreateSubscriptionRequest Clone()
        {
            return new CreateSubscriptionRequest(this);
        }
    }
}
