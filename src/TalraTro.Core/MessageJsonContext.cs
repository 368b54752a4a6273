/*
 * Supplies System.Text.Json contract metadata and direct write routines for three message shapes:
 * a login token, a managed command and a managed error. Each Create_ method either keeps a type
 * info that the helper returns for the given options, or builds object metadata from four pieces:
 * a constructor delegate, a property initializer, constructor parameter descriptions and a
 * serialize handler. Reading goes through the constructor delegate, which receives an args array
 * ordered by parameter position. Writing can use the handler, which emits the fields in a fixed
 * order without looking at property metadata. The ManagedCommand and ManagedError properties cache
 * the resolved info in backing fields after the first lookup through Options.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace TalraTro.Core;

#nullable disable annotations // Annotations are not honored and can be omitted

public partial class MessageJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the LoginToken contract for the given options. Both branches end with this context
    /// stamped as the originating resolver.
    /// </summary>
    private JsonTypeInfo<LoginToken> Create_LoginToken(JsonSerializerOptions options)
    {
        // A true result means a type info already came back for these options. In that case the
        // object metadata below is never built, and only the resolver stamp further down is
        // applied.
        if (!TryGetTypeInfoForRuntimeCustomConverter<LoginToken>(options, out var jsonTypeInfo))
        {
            // ObjectCreator stays null, so there is no parameterless construction. A read first
            // collects the constructor argument and then calls the parameterized delegate below.
            JsonObjectInfoValues<LoginToken> objectInfo = new JsonObjectInfoValues<LoginToken>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = delegate (object[] args)
                {
                    // args[0] is the value bound to the Position 0 parameter described in
                    // LoginTokenCtorParamInit. The cast expects a string or null in that slot.
                    return new LoginToken((string)args[0]);
                },
                PropertyMetadataInitializer = delegate (JsonSerializerContext _)
                {
                    // Property metadata is created only when first needed. It uses the options
                    // captured by this closure, not the context passed to the delegate.
                    return LoginTokenPropInit(options);
                },
                ConstructorParameterMetadataInitializer = LoginTokenCtorParamInit,
                ConstructorAttributeProviderFactory = delegate
                {
                    // Consulted only when attributes of the constructor are requested. It looks up
                    // the exact LoginToken(string) signature, including non-public constructors.
                    return typeof(LoginToken).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[1] { typeof(string) }, null);
                },
                SerializeHandler = LoginTokenSerializeHandler,
            };
            // CreateObjectInfo combines the creator, initializers and handler into one contract
            // bound to these options.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // Null sets no per-type number handling override, so whatever the options set applies.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both paths, so the info reports this context as its source, including info that
        // came from the helper above.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Describes the single Token property, with getter, throwing setter, reflection lookup and
    /// nullability flags.
    /// </summary>
    private static JsonPropertyInfo[] LoginTokenPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[1];
        JsonPropertyInfoValues<string> values = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(LoginToken),
            Converter = null,
            Getter = delegate (object obj)
            {
                // Used on the metadata-driven write path. It reads Token straight from the
                // instance.
                return ((LoginToken)obj).Token;
            },
            Setter = delegate (object obj, string value)
            {
                // Token reaches a LoginToken only through its constructor, so any attempt to
                // assign it after construction ends in this exception.
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Token",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                // Reflection lookup by name, string return type and no index parameters. It runs
                // only when attributes on Token are requested.
                return typeof(LoginToken).GetProperty("Token", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, values);
        // Non-nullable getter and setter flags let the serializer reject a null Token, on write
        // and on read respectively, when the options respect nullable annotations.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Direct write path for LoginToken: one object with a single string member, with no
    /// per-property metadata lookups.
    /// </summary>
    private void LoginTokenSerializeHandler(Utf8JsonWriter writer, LoginToken value)
    {
        // A null instance becomes JSON null rather than an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // PropName_token is a pre-encoded property name. If Token is null, WriteString emits JSON
        // null for the member.
        writer.WriteString(PropName_token, value.Token);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Constructor parameter descriptions for LoginToken. Position ties each entry to its slot in
    /// the args array that the constructor delegate reads.
    /// </summary>
    private static JsonParameterInfoValues[] LoginTokenCtorParamInit()
    {
        return new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // The name matches the Token property. This is how the reader pairs the property
                // with this parameter, so the value lands in args[0] rather than going through the
                // throwing setter.
                Name = "Token",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };
    }

    /// <summary>
    /// Public accessor for the ManagedCommand contract under this context's Options.
    /// </summary>
    public JsonTypeInfo<ManagedCommand> ManagedCommand
    {
        get
        {
            JsonTypeInfo<ManagedCommand> result;
            // The first call resolves through Options.GetTypeInfo and stores the result in
            // _ManagedCommand. Later calls return the cached instance without another lookup.
            if ((result = _ManagedCommand) == null)
            {
                result = (_ManagedCommand = (JsonTypeInfo<ManagedCommand>)Options.GetTypeInfo(typeof(ManagedCommand)));
            }
            return result;
        }
    }

    /// <summary>
    /// Same construction as Create_LoginToken, here for the seven-field command. Reads again go
    /// only through the parameterized constructor.
    /// </summary>
    private JsonTypeInfo<ManagedCommand> Create_ManagedCommand(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ManagedCommand>(options, out var jsonTypeInfo))
        {
            JsonObjectInfoValues<ManagedCommand> objectInfo = new JsonObjectInfoValues<ManagedCommand>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = delegate (object[] args)
                {
                    // Argument order follows the Position values in ManagedCommandCtorParamInit:
                    // Id 0, Action 1, Expires 2, Product 3, Ticket 4, Hash 5, Size 6. The unboxing
                    // casts need args[2] to hold a boxed DateTimeOffset and args[6] a boxed long.
                    // When Size is absent from the input, its declared default 0L fills that slot.
                    return new ManagedCommand((string)args[0], (string)args[1], (DateTimeOffset)args[2], (string)args[3], (string)args[4], (string)args[5], (long)args[6]);
                },
                PropertyMetadataInitializer = delegate (JsonSerializerContext _)
                {
                    return ManagedCommandPropInit(options);
                },
                ConstructorParameterMetadataInitializer = ManagedCommandCtorParamInit,
                ConstructorAttributeProviderFactory = delegate
                {
                    // The seven-type array must match the constructor's parameter types in the
                    // same order as the casts above, or the lookup finds no constructor.
                    return typeof(ManagedCommand).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(string), typeof(DateTimeOffset), typeof(string), typeof(string), typeof(string), typeof(long) }, null);
                },
                SerializeHandler = ManagedCommandSerializeHandler,
            };
            // Builds the command contract from the pieces above. If the helper already produced an
            // info, this step is skipped.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // The stamp applies whichever branch produced the info.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static JsonPropertyInfo[] ManagedCommandPropInit(JsonSerializerOptions options)
    {
        // Seven entries, filled in the same order in which the constructor parameters are numbered
        // and the serialize handler writes the fields.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[7];
        JsonPropertyInfoValues<string> values = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Id;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Id",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedCommand).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, values);
        // Id and Action get non-nullable flags. Product, Ticket and Hash leave them unset,
        // matching their nullable constructor parameters. Expires and Size are value types that
        // cannot hold null.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        JsonPropertyInfoValues<string> values2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Action;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Action",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedCommand).GetProperty("Action", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        // Action gets the same non-nullable treatment as Id in slot 0.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, values2);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        JsonPropertyInfoValues<DateTimeOffset> values3 = new JsonPropertyInfoValues<DateTimeOffset>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Expires;
            },
            Setter = delegate (object obj, DateTimeOffset value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Expires",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                // Expires is typed DateTimeOffset here, in the getter, in the constructor cast and
                // in the parameter entry. All four have to change together.
                return typeof(ManagedCommand).GetProperty("Expires", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(DateTimeOffset), Type.EmptyTypes, null);
            },
        };
        // No nullability flags follow, because DateTimeOffset is a value type.
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, values3);
        JsonPropertyInfoValues<string> values4 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Product;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Product",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedCommand).GetProperty("Product", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        // Unlike Id and Action, Product has no nullability flags set, in line with its nullable
        // constructor parameter whose default is null.
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, values4);
        JsonPropertyInfoValues<string> values5 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Ticket;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Ticket",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedCommand).GetProperty("Ticket", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        // Ticket, like Product, is left without nullability flags.
        properties[4] = JsonMetadataServices.CreatePropertyInfo(options, values5);
        JsonPropertyInfoValues<string> values6 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Hash;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Hash",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedCommand).GetProperty("Hash", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        // Hash is also left without nullability flags. Its constructor parameter defaults to null.
        properties[5] = JsonMetadataServices.CreatePropertyInfo(options, values6);
        JsonPropertyInfoValues<long> values7 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedCommand),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedCommand)obj).Size;
            },
            Setter = delegate (object obj, long value)
            {
                // Size, like every ManagedCommand property, has a constructor parameter of the
                // same name. Reads pass it through args[6], not through this setter.
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Size",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                // Size is a long, so the lookup uses typeof(long) and the handler writes it with
                // WriteNumber rather than WriteString.
                return typeof(ManagedCommand).GetProperty("Size", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(long), Type.EmptyTypes, null);
            },
        };
        // Slot 6 is the last entry, so the array is full when it is returned.
        properties[6] = JsonMetadataServices.CreatePropertyInfo(options, values7);
        return properties;
    }

    /// <summary>
    /// Writes the command as one object in the fixed order Id, Action, Expires, Product, Ticket,
    /// Hash, Size. A null command becomes JSON null.
    /// </summary>
    private void ManagedCommandSerializeHandler(Utf8JsonWriter writer, ManagedCommand value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_id, value.Id);
        writer.WriteString(PropName_action, value.Action);
        // The DateTimeOffset overload writes an ISO 8601 string that includes the offset, not a
        // number of ticks.
        writer.WriteString(PropName_expires, value.Expires);
        // Product, Ticket and Hash may be null. WriteString then emits the member with a JSON null
        // value rather than omitting it.
        writer.WriteString(PropName_product, value.Product);
        writer.WriteString(PropName_ticket, value.Ticket);
        writer.WriteString(PropName_hash, value.Hash);
        // Size goes out as a JSON number. A command read without Size therefore writes 0 here.
        writer.WriteNumber(PropName_size, value.Size);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The last four parameters declare defaults, so input that lacks them still constructs:
    /// Product, Ticket and Hash become null and Size becomes 0L. Id, Action and Expires declare no
    /// default and are marked non-nullable.
    /// </summary>
    private static JsonParameterInfoValues[] ManagedCommandCtorParamInit()
    {
        return new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // Each name matches a property name, which pairs that property with its parameter.
                // Position must equal the args index used by the constructor delegate. For
                // example, Expires at 2 is unboxed as DateTimeOffset from args[2].
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Action",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Expires",
                ParameterType = typeof(DateTimeOffset),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Product",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Ticket",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Hash",
                ParameterType = typeof(string),
                Position = 5,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Size",
                ParameterType = typeof(long),
                Position = 6,
                HasDefaultValue = true,
                DefaultValue = 0L,
                IsNullable = false,
            },
        };
    }

    /// <summary>
    /// Public accessor for the ManagedError contract. It resolves once through Options and then
    /// serves the cached info.
    /// </summary>
    public JsonTypeInfo<ManagedError> ManagedError
    {
        get
        {
            JsonTypeInfo<ManagedError> result;
            // The null check on _ManagedError decides between returning the cached info and
            // resolving it for the first time.
            if ((result = _ManagedError) == null)
            {
                result = (_ManagedError = (JsonTypeInfo<ManagedError>)Options.GetTypeInfo(typeof(ManagedError)));
            }
            return result;
        }
    }

    /// <summary>
    /// Builds the ManagedError contract. Reads construct through the four-argument constructor,
    /// using parameter metadata from ManagedErrorCtorParamInit.
    /// </summary>
    private JsonTypeInfo<ManagedError> Create_ManagedError(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ManagedError>(options, out var jsonTypeInfo))
        {
            JsonObjectInfoValues<ManagedError> objectInfo = new JsonObjectInfoValues<ManagedError>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = delegate (object[] args)
                {
                    // The casts are positional. args[0] must be a boxed DateTimeOffset and args[2]
                    // a boxed int, with strings in args[1] and args[3].
                    return new ManagedError((DateTimeOffset)args[0], (string)args[1], (int)args[2], (string)args[3]);
                },
                PropertyMetadataInitializer = delegate (JsonSerializerContext _)
                {
                    return ManagedErrorPropInit(options);
                },
                ConstructorParameterMetadataInitializer = ManagedErrorCtorParamInit,
                ConstructorAttributeProviderFactory = delegate
                {
                    // The constructor signature looked up here must agree with the casts above.
                    return typeof(ManagedError).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(DateTimeOffset), typeof(string), typeof(int), typeof(string) }, null);
                },
                SerializeHandler = ManagedErrorSerializeHandler,
            };
            // Combines the ManagedError pieces into one contract bound to the options.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // As in the other Create_ methods, the resolver stamp applies on both branches.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static JsonPropertyInfo[] ManagedErrorPropInit(JsonSerializerOptions options)
    {
        // Four properties. Only the two string properties, Source and Message, get non-nullable
        // flags.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[4];
        JsonPropertyInfoValues<DateTimeOffset> values = new JsonPropertyInfoValues<DateTimeOffset>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedError),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedError)obj).At;
            },
            Setter = delegate (object obj, DateTimeOffset value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "At",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedError).GetProperty("At", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(DateTimeOffset), Type.EmptyTypes, null);
            },
        };
        // At is a DateTimeOffset, a value type, so no nullability flags follow.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, values);
        JsonPropertyInfoValues<string> values2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedError),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedError)obj).Source;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Source",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedError).GetProperty("Source", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, values2);
        // Source is non-nullable in both directions. When the options respect nullable
        // annotations, a null Source is rejected on write and on read.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        JsonPropertyInfoValues<int> values3 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedError),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedError)obj).EventId;
            },
            Setter = delegate (object obj, int value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "EventId",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                // EventId is an int, so it is looked up with typeof(int) and written as a JSON
                // number.
                return typeof(ManagedError).GetProperty("EventId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int), Type.EmptyTypes, null);
            },
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, values3);
        JsonPropertyInfoValues<string> values4 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ManagedError),
            Converter = null,
            Getter = delegate (object obj)
            {
                return ((ManagedError)obj).Message;
            },
            Setter = delegate (object obj, string value)
            {
                throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Message",
            JsonPropertyName = null,
            AttributeProviderFactory = delegate
            {
                return typeof(ManagedError).GetProperty("Message", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null);
            },
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, values4);
        // Message gets the same non-nullable flags as Source.
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Direct writer for ManagedError, writing At, Source, EventId and Message in that order.
    /// </summary>
    private void ManagedErrorSerializeHandler(Utf8JsonWriter writer, ManagedError value)
    {
        // A null error becomes JSON null instead of an object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // At is written as an ISO 8601 string with offset by the DateTimeOffset overload.
        writer.WriteString(PropName_at, value.At);
        writer.WriteString(PropName_source, value.Source);
        // EventId goes out as a JSON number, not a string.
        writer.WriteNumber(PropName_eventId, value.EventId);
        writer.WriteString(PropName_message, value.Message);
        writer.WriteEndObject();
    }
}
