// [SerializablePortable] marks a type as serializable. SerializableAttribute is sealed and is
// compiled into the type's metadata flag, so the portable name is an alias of it, which keeps
// the real [Serializable] behaviour (binary and data contract serialization of all fields).
global using SerializablePortableAttribute = global::System.SerializableAttribute;
