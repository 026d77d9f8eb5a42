/*
 * Immutable value identifying an attribute by object type, name and identifier, with equality
 * based on all three plus a runtime type contract. Values are set once through the constructor or
 * init accessors, compared and hashed field by field, printed in a "{ Member = value }" form,
 * copied via Clone and unpacked via Deconstruct. Because hashing and equality use the same fields,
 * instances work as dictionary keys or set entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
    public class AttributeToImport : IEquatable<AttributeToImport>
    {
        private readonly ObjectType _objectType;

        private readonly string _name;

        private readonly string _identifier;

        /// <summary>
        /// Derived types override this so an instance never equals one of a different subclass,
        /// even when all three fields match.
        /// </summary>
        protected virtual Type EqualityContract
        {
            get
            {
                return typeof(AttributeToImport);
            }
        }

        public ObjectType ObjectType
        {
            get
            {
                return _objectType;
            }

            init
            {
                _objectType = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            init
            {
                _name = value;
            }
        }

        public string Identifier
        {
            get
            {
                return _identifier;
            }

            init
            {
                _identifier = value;
            }
        }

        public AttributeToImport(ObjectType objectType, string name, string identifier)
        {
            _objectType = objectType;
            _name = name;
            _identifier = identifier;
        }

        /// <summary>
        /// Clone calls this to copy the fields directly, and a subclass can chain to it for its own
        /// copies.
        /// </summary>
        protected AttributeToImport(AttributeToImport original)
        {
            _objectType = original._objectType;
            _name = original._name;
            _identifier = original._identifier;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("AttributeToImport");
            stringBuilder.Append(" { ");
            // AppendMembers returns true after writing members, which adds the space before the
            // closing brace, giving e.g. "AttributeToImport { ObjectType = T, Name = n, Identifier
            // = i }".
            if (AppendMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected virtual bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack if
            // member formatting recurses too deeply.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("ObjectType = ");
            builder.Append(ObjectType.ToString());
            builder.Append(", Name = ");
            // A null Name or Identifier appends nothing, leaving e.g. "Name = , Identifier = ".
            builder.Append(Name);
            builder.Append(", Identifier = ");
            builder.Append(Identifier);
            return true;
        }

        public static bool IsNotEqual(AttributeToImport left, AttributeToImport right)
        {
            return !IsEqual(left, right);
        }

        public static bool IsEqual(AttributeToImport left, AttributeToImport right)
        {
            // The same reference, including both null, is equal; a null left against a non-null
            // right is unequal; otherwise the result comes from left.Equals.
            if ((object)left != (object)right)
            {
                if (left != null)
                {
                    return left.Equals(right);
                }

                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Combines the type contract and the three fields by repeatedly multiplying the
            // running hash by a fixed constant and adding the next hash; null strings hash as zero
            // through the default comparer.
            return ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<ObjectType>.Default.GetHashCode(_objectType)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AttributeToImport);
        }

        public virtual bool Equals(AttributeToImport other)
        {
            if ((object)this != (object)other)
            {
                if (other != null)
                {
                    // String fields compare ordinally and case-sensitively, so "Mail" and "mail"
                    // are not equal.
                    if (EqualityContract == other.EqualityContract && EqualityComparer<ObjectType>.Default.Equals(_objectType, other._objectType) && EqualityComparer<string>.Default.Equals(_name, other._name))
                    {
                        return EqualityComparer<string>.Default.Equals(_identifier, other._identifier);
                    }
                }

                return false;
            }

            return true;
        }

        public virtual AttributeToImport Clone()
        {
            return new AttributeToImport(this);
        }

        /// <summary>
        /// Enables positional syntax such as var (type, name, id) = attribute.
        /// </summary>
        public void Deconstruct(out ObjectType objectType, out string name, out string identifier)
        {
            objectType = ObjectType;
            name = Name;
            identifier = Identifier;
        }
    }
}
