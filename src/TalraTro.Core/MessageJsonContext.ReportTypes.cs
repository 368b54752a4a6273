/*
 * Supplies System.Text.Json metadata and direct write routines for report payloads: ManagedError
 * arrays, ManagedMetrics, ManagedNetwork and ManagedProgram. Each public property asks
 * Options.GetTypeInfo for its type once and caches the result in a backing field. The Create_
 * methods build that metadata, either by deferring to a converter registered on the options or by
 * describing the type's constructor, properties and write handler. Values are read in through
 * constructor arguments, because every property setter described here throws, while writing uses
 * the SerializeHandler methods, which emit JSON straight to a Utf8JsonWriter.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace TalraTro.Core
{
    public partial class MessageJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Describes the four ManagedError constructor parameters used when reading. Position must
        /// match the constructor's parameter order, because the created argument array is indexed
        /// by it. Here At is slot 0 and Message is slot 3.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ManagedErrorCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Name is how an incoming JSON property is matched to this parameter. Changing it
                // without changing the constructor parameter name breaks the match for At.
                Name = "At",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "EventId",
                ParameterType = typeof(int),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "Message",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Resolves the metadata through Options on first access, so a converter or resolver
        /// configured there is honoured. After that it returns the cached value. Callers pass this
        /// to JsonSerializer to read or write ManagedError[] without reflection-based discovery.
        /// </summary>
        public JsonTypeInfo<global::TalraTro.Core.ManagedError[]> ManagedErrorArray
        {
            // The ?? with assignment fills the backing field only while it is null. A later call
            // skips GetTypeInfo entirely. The cast is needed because GetTypeInfo returns the
            // non-generic JsonTypeInfo.
            get => _ManagedErrorArray ?? (_ManagedErrorArray = (JsonTypeInfo<global::TalraTro.Core.ManagedError[]>)Options.GetTypeInfo(typeof(global::TalraTro.Core.ManagedError[])));
        }

        /// <summary>
        /// Builds array metadata for ManagedError[]. Elements are handled by whatever metadata the
        /// options resolve for ManagedError.
        /// </summary>
        private JsonTypeInfo<global::TalraTro.Core.ManagedError[]> Create_ManagedErrorArray(JsonSerializerOptions options)
        {
            // If the options hold a converter for ManagedError[], this returns type info wrapping
            // that converter, and the collection description below is skipped. Either way,
            // OriginatingResolver is set afterwards.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TalraTro.Core.ManagedError[]>(options, out JsonTypeInfo<global::TalraTro.Core.ManagedError[]> jsonTypeInfo))
            {
                // ObjectCreator is null because arrays are built by the array metadata itself
                // rather than by a parameterless constructor. SerializeHandler gives writers a
                // direct path that bypasses per-element metadata lookups.
                JsonCollectionInfoValues<global::TalraTro.Core.ManagedError[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = ManagedErrorArraySerializeHandler
                };

                // CreateArrayInfo takes the element type as its generic argument. The result is
                // typed for ManagedError[].
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::TalraTro.Core.ManagedError>(options, collectionInfo);
                // A null NumberHandling means no per-type override, so the options' number
                // handling applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the source of the metadata, which links the type info back to
            // the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes null for a null array. Otherwise it writes a JSON array with one entry per
        /// element in index order, so an empty array becomes []. Each element is written by
        /// ManagedErrorSerializeHandler, which receives the same writer and so appends inside this
        /// array.
        /// </summary>
        private void ManagedErrorArraySerializeHandler(Utf8JsonWriter writer, global::TalraTro.Core.ManagedError[]? value)
        {
            // Handles a null reference before WriteStartArray, so no unmatched bracket is ever
            // opened.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The start and end calls bracket the loop. An exception thrown inside the loop leaves
            // the writer with an unclosed array.
            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                ManagedErrorSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Same lazy lookup and caching as ManagedErrorArray, for ManagedMetrics.
        /// </summary>
        public JsonTypeInfo<global::TalraTro.Core.ManagedMetrics> ManagedMetrics
        {
            get => _ManagedMetrics ?? (_ManagedMetrics = (JsonTypeInfo<global::TalraTro.Core.ManagedMetrics>)Options.GetTypeInfo(typeof(global::TalraTro.Core.ManagedMetrics)));
        }

        /// <summary>
        /// Builds object metadata for ManagedMetrics. Reads go through its six-argument constructor
        /// and writes go through ManagedMetricsSerializeHandler.
        /// </summary>
        private JsonTypeInfo<global::TalraTro.Core.ManagedMetrics> Create_ManagedMetrics(JsonSerializerOptions options)
        {
            // A converter registered on the options for ManagedMetrics takes precedence over the
            // object description built below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TalraTro.Core.ManagedMetrics>(options, out JsonTypeInfo<global::TalraTro.Core.ManagedMetrics> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path. The parameterized
                // creator unboxes args[0] as double and args[1] through args[5] as long, so each
                // slot must hold exactly that boxed type. For example, args {12.5, 100L, 200L, 3L,
                // 4L, 60L} constructs an instance with Cpu 12.5 and UptimeSeconds 60.
                // PropertyMetadataInitializer closes over the options passed to this method.
                JsonObjectInfoValues<global::TalraTro.Core.ManagedMetrics> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::TalraTro.Core.ManagedMetrics((double)args[0], (long)args[1], (long)args[2], (long)args[3], (long)args[4], (long)args[5]),
                    PropertyMetadataInitializer = _ => ManagedMetricsPropInit(options),
                    ConstructorParameterMetadataInitializer = ManagedMetricsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, new global::System.Type[] { typeof(double), typeof(long), typeof(long), typeof(long), typeof(long), typeof(long) }, modifiers: null),
                    SerializeHandler = ManagedMetricsSerializeHandler
                };

                // CreateObjectInfo combines the creator, property list, constructor parameters and
                // write handler into one type info.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TalraTro.Core.ManagedMetrics>(options, objectInfo);
                // Leaves number handling to the options rather than fixing it for this type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both the converter path and the object path, so the returned info always
            // points back to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the six ManagedMetrics properties in the order Cpu, MemoryUsed, MemoryTotal,
        /// DiskFree, DiskTotal, UptimeSeconds. That order is their index in the returned array.
        /// </summary>
        private static JsonPropertyInfo[] ManagedMetricsPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of info entries filled in below. Adding a
            // property means growing this size and adding a matching slot.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            // Getter casts the boxed object to ManagedMetrics, so it only works on that type. The
            // Setter throws InvalidOperationException, so values can reach the object only through
            // constructor arguments. AttributeProviderFactory finds the Cpu property by
            // reflection, including non-public members, only when attributes are requested.
            var info0 = new JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).Cpu,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Cpu",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("Cpu", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // CreatePropertyInfo<double> must match the property's CLR type declared in info0.
            // Using a mismatched generic argument gives metadata that disagrees with the getter.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<double>(options, info0);

            // MemoryUsed is typed long, so its getter result and CreatePropertyInfo<long> must
            // agree.
            var info1 = new JsonPropertyInfoValues<long>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).MemoryUsed,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MemoryUsed",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("MemoryUsed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<long>(options, info1);

            var info2 = new JsonPropertyInfoValues<long>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).MemoryTotal,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MemoryTotal",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("MemoryTotal", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<long>(options, info2);

            var info3 = new JsonPropertyInfoValues<long>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).DiskFree,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DiskFree",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("DiskFree", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<long>(options, info3);

            var info4 = new JsonPropertyInfoValues<long>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).DiskTotal,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DiskTotal",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("DiskTotal", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<long>(options, info4);

            var info5 = new JsonPropertyInfoValues<long>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedMetrics),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedMetrics)obj).UptimeSeconds,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UptimeSeconds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedMetrics).GetProperty("UptimeSeconds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo<long>(options, info5);

            // Returns the filled array. Every slot from 0 to 5 has been assigned above.
            return properties;
        }

        /// <summary>
        /// Writes a ManagedMetrics instance as one JSON object with six numeric members. A null
        /// instance is written as JSON null instead. The member names come from the PropName_
        /// fields rather than the PropertyName strings above.
        /// </summary>
        private void ManagedMetricsSerializeHandler(Utf8JsonWriter writer, global::TalraTro.Core.ManagedMetrics? value)
        {
            // Checked before WriteStartObject, so a null value produces a bare null token and not
            // an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // All six members are written between the start and end calls. The output order is
            // fixed by this sequence, not by the property metadata order.
            writer.WriteStartObject();

            // Cpu is a double. Utf8JsonWriter rejects NaN and infinity here with an
            // ArgumentException, while the five long members can always be written.
            writer.WriteNumber(PropName_cpu, value.Cpu);
            writer.WriteNumber(PropName_memoryUsed, value.MemoryUsed);
            writer.WriteNumber(PropName_memoryTotal, value.MemoryTotal);
            writer.WriteNumber(PropName_diskFree, value.DiskFree);
            writer.WriteNumber(PropName_diskTotal, value.DiskTotal);
            writer.WriteNumber(PropName_uptimeSeconds, value.UptimeSeconds);

            // Closes the object opened above. Omitting it leaves the writer in an invalid state
            // for any enclosing array or object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the six ManagedMetrics constructor parameters. Positions 0 to 5 match the args
        /// indexes unboxed by the creator in Create_ManagedMetrics. None has a default value, and
        /// none is nullable, since each is a double or long.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ManagedMetricsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Cpu at position 0 is the only double. Reordering these entries without
                // reordering the constructor would send values to the wrong argument or fail the
                // unboxing cast.
                Name = "Cpu",
                ParameterType = typeof(double),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "MemoryUsed",
                ParameterType = typeof(long),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "MemoryTotal",
                ParameterType = typeof(long),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "DiskFree",
                ParameterType = typeof(long),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "DiskTotal",
                ParameterType = typeof(long),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "UptimeSeconds",
                ParameterType = typeof(long),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Same lazy lookup and caching as the other properties, for ManagedNetwork.
        /// </summary>
        public JsonTypeInfo<global::TalraTro.Core.ManagedNetwork> ManagedNetwork
        {
            get => _ManagedNetwork ?? (_ManagedNetwork = (JsonTypeInfo<global::TalraTro.Core.ManagedNetwork>)Options.GetTypeInfo(typeof(global::TalraTro.Core.ManagedNetwork)));
        }

        /// <summary>
        /// Builds object metadata for ManagedNetwork from its three-double constructor and its
        /// write handler.
        /// </summary>
        private JsonTypeInfo<global::TalraTro.Core.ManagedNetwork> Create_ManagedNetwork(JsonSerializerOptions options)
        {
            // A converter on the options for ManagedNetwork wins over the description built here.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TalraTro.Core.ManagedNetwork>(options, out JsonTypeInfo<global::TalraTro.Core.ManagedNetwork> jsonTypeInfo))
            {
                // All three constructor slots are unboxed as double, in the order DownloadMbps,
                // UploadMbps, LatencyMs. For example, args {100.0, 20.0, 15.5} gives LatencyMs
                // 15.5. A boxed float or int in any slot would fail the cast.
                JsonObjectInfoValues<global::TalraTro.Core.ManagedNetwork> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::TalraTro.Core.ManagedNetwork((double)args[0], (double)args[1], (double)args[2]),
                    PropertyMetadataInitializer = _ => ManagedNetworkPropInit(options),
                    ConstructorParameterMetadataInitializer = ManagedNetworkCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedNetwork).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, new global::System.Type[] { typeof(double), typeof(double), typeof(double) }, modifiers: null),
                    SerializeHandler = ManagedNetworkSerializeHandler
                };

                // Produces the object type info from the creator, properties and handler described
                // above.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TalraTro.Core.ManagedNetwork>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the three ManagedNetwork double properties, indexed 0 to 2 in the order
        /// DownloadMbps, UploadMbps, LatencyMs.
        /// </summary>
        private static JsonPropertyInfo[] ManagedNetworkPropInit(JsonSerializerOptions options)
        {
            // The size 3 must match the three info entries below.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            // As with ManagedMetrics, the getter requires a ManagedNetwork instance, and the
            // setter throws, so reading relies on the constructor.
            var info0 = new JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedNetwork),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedNetwork)obj).DownloadMbps,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DownloadMbps",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedNetwork).GetProperty("DownloadMbps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<double>(options, info0);

            var info1 = new JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedNetwork),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedNetwork)obj).UploadMbps,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UploadMbps",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedNetwork).GetProperty("UploadMbps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<double>(options, info1);

            var info2 = new JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TalraTro.Core.ManagedNetwork),
                Converter = null,
                Getter = static obj => ((global::TalraTro.Core.ManagedNetwork)obj).LatencyMs,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LatencyMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedNetwork).GetProperty("LatencyMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes ManagedNetwork as an object with three numeric members, or JSON null for a null
        /// instance.
        /// </summary>
        private void ManagedNetworkSerializeHandler(Utf8JsonWriter writer, global::TalraTro.Core.ManagedNetwork? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // All three values are doubles, so a NaN or infinite measurement makes Utf8JsonWriter
            // throw ArgumentException partway through the object.
            writer.WriteNumber(PropName_downloadMbps, value.DownloadMbps);
            writer.WriteNumber(PropName_uploadMbps, value.UploadMbps);
            writer.WriteNumber(PropName_latencyMs, value.LatencyMs);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the ManagedNetwork constructor parameters, all double and all without defaults.
        /// Their positions 0 to 2 line up with the creator's args indexes.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ManagedNetworkCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // DownloadMbps at position 0 becomes args[0] in the creator.
                Name = "DownloadMbps",
                ParameterType = typeof(double),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "UploadMbps",
                ParameterType = typeof(double),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },

            new()
            {
                Name = "LatencyMs",
                ParameterType = typeof(double),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Same lazy lookup and caching as the other properties, for ManagedProgram.
        /// </summary>
        public JsonTypeInfo<global::TalraTro.Core.ManagedProgram> ManagedProgram
        {
            get => _ManagedProgram ?? (_ManagedProgram = (JsonTypeInfo<global::TalraTro.Core.ManagedProgram>)Options.GetTypeInfo(typeof(global::TalraTro.Core.ManagedProgram)));
        }

        /// <summary>
        /// Builds object metadata for ManagedProgram, whose constructor takes four strings.
        /// </summary>
        private JsonTypeInfo<global::TalraTro.Core.ManagedProgram> Create_ManagedProgram(JsonSerializerOptions options)
        {
            // A converter on the options for ManagedProgram replaces the object description below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TalraTro.Core.ManagedProgram>(options, out JsonTypeInfo<global::TalraTro.Core.ManagedProgram> jsonTypeInfo))
            {
                // Each of the four slots is cast to string, so a null slot passes through as null,
                // but a non-string value throws InvalidCastException. Property and parameter
                // details come from ManagedProgramPropInit and ManagedProgramCtorParamInit, and
                // writing is done by ManagedProgramSerializeHandler.
                JsonObjectInfoValues<global::TalraTro.Core.ManagedProgram> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::TalraTro.Core.ManagedProgram((string)args[0], (string)args[1], (string)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => ManagedProgramPropInit(options),
                    ConstructorParameterMetadataInitializer = ManagedProgramCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::TalraTro.Core.ManagedProgram).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string) }, modifiers: null),
                    SerializeHandler = ManagedProgramSerializeHandler
                };

                // Combines the constructor, property and handler descriptions into the
                // ManagedProgram type info.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TalraTro.Core.ManagedProgram>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // As for the other types, the info is tied back to this context before it is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
