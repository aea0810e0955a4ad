// [SerializablePortable] marks a type as serializable; see the same alias in SelveNor.dll.
global using SerializablePortableAttribute = global::System.SerializableAttribute;
