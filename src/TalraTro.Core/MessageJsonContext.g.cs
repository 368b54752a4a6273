#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8604 // Possible null reference argument

namespace TalraTro.Core
{
    public partial class MessageJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// The default <see cref="global::System.Text.Json.JsonSerializerOptions"/> instance.
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new global::System.Text.Json.JsonSerializerOptions()
        {
            PropertyNamingPolicy = global::System.Text.Json.JsonNamingPolicy.CamelCase,
        };

        /// The singleton instance for the source generation context.
        public static global::TalraTro.Core.MessageJsonContext Default { get; } = new global::TalraTro.Core.MessageJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));

        protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        public MessageJsonContext() : base(null)
        {
        }

        public MessageJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? runtimeConverter = options.Converters[i];
                if (runtimeConverter?.CanConvert(type) == true)
                {
                    return ExpandConverter(type, runtimeConverter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type) =>
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? typeInfo) ? typeInfo : null;

        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(global::TalraTro.Core.DeviceDetails))
            {
                return Create_DeviceDetails(options);
            }

            if (type == typeof(global::TalraTro.Core.DeviceInfo))
            {
                return Create_DeviceInfo(options);
            }

            if (type == typeof(global::TalraTro.Core.DeviceInfo[]))
            {
                return Create_DeviceInfoArray(options);
            }

            if (type == typeof(global::TalraTro.Core.LoginCredentials))
            {
                return Create_LoginCredentials(options);
            }

            if (type == typeof(global::TalraTro.Core.LoginToken))
            {
                return Create_LoginToken(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedCommand))
            {
                return Create_ManagedCommand(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedError))
            {
                return Create_ManagedError(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedError[]))
            {
                return Create_ManagedErrorArray(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedMetrics))
            {
                return Create_ManagedMetrics(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedNetwork))
            {
                return Create_ManagedNetwork(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedProgram))
            {
                return Create_ManagedProgram(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedProgram[]))
            {
                return Create_ManagedProgramArray(options);
            }

            if (type == typeof(global::TalraTro.Core.ManagedReport))
            {
                return Create_ManagedReport(options);
            }

            if (type == typeof(global::TalraTro.Core.Message))
            {
                return Create_Message(options);
            }

            if (type == typeof(global::System.DateTimeOffset))
            {
                return Create_DateTimeOffset(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(long))
            {
                return Create_Int64(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
        private static readonly global::System.Text.Json.JsonEncodedText PropName_localAddresses = global::System.Text.Json.JsonEncodedText.Encode("localAddresses");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_macAddresses = global::System.Text.Json.JsonEncodedText.Encode("macAddresses");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_user = global::System.Text.Json.JsonEncodedText.Encode("user");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_publicAddress = global::System.Text.Json.JsonEncodedText.Encode("publicAddress");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_id = global::System.Text.Json.JsonEncodedText.Encode("id");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_name = global::System.Text.Json.JsonEncodedText.Encode("name");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_platform = global::System.Text.Json.JsonEncodedText.Encode("platform");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_lastConnected = global::System.Text.Json.JsonEncodedText.Encode("lastConnected");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_online = global::System.Text.Json.JsonEncodedText.Encode("online");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_details = global::System.Text.Json.JsonEncodedText.Encode("details");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_version = global::System.Text.Json.JsonEncodedText.Encode("version");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_backgroundService = global::System.Text.Json.JsonEncodedText.Encode("backgroundService");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_updateStatus = global::System.Text.Json.JsonEncodedText.Encode("updateStatus");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_managed = global::System.Text.Json.JsonEncodedText.Encode("managed");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_latestVersion = global::System.Text.Json.JsonEncodedText.Encode("latestVersion");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_username = global::System.Text.Json.JsonEncodedText.Encode("username");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_password = global::System.Text.Json.JsonEncodedText.Encode("password");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_token = global::System.Text.Json.JsonEncodedText.Encode("token");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_action = global::System.Text.Json.JsonEncodedText.Encode("action");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_expires = global::System.Text.Json.JsonEncodedText.Encode("expires");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_product = global::System.Text.Json.JsonEncodedText.Encode("product");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ticket = global::System.Text.Json.JsonEncodedText.Encode("ticket");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_hash = global::System.Text.Json.JsonEncodedText.Encode("hash");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_size = global::System.Text.Json.JsonEncodedText.Encode("size");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_at = global::System.Text.Json.JsonEncodedText.Encode("at");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_source = global::System.Text.Json.JsonEncodedText.Encode("source");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_eventId = global::System.Text.Json.JsonEncodedText.Encode("eventId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_message = global::System.Text.Json.JsonEncodedText.Encode("message");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_cpu = global::System.Text.Json.JsonEncodedText.Encode("cpu");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_memoryUsed = global::System.Text.Json.JsonEncodedText.Encode("memoryUsed");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_memoryTotal = global::System.Text.Json.JsonEncodedText.Encode("memoryTotal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_diskFree = global::System.Text.Json.JsonEncodedText.Encode("diskFree");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_diskTotal = global::System.Text.Json.JsonEncodedText.Encode("diskTotal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_uptimeSeconds = global::System.Text.Json.JsonEncodedText.Encode("uptimeSeconds");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_downloadMbps = global::System.Text.Json.JsonEncodedText.Encode("downloadMbps");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_uploadMbps = global::System.Text.Json.JsonEncodedText.Encode("uploadMbps");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_latencyMs = global::System.Text.Json.JsonEncodedText.Encode("latencyMs");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_publisher = global::System.Text.Json.JsonEncodedText.Encode("publisher");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_status = global::System.Text.Json.JsonEncodedText.Encode("status");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_metrics = global::System.Text.Json.JsonEncodedText.Encode("metrics");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_programs = global::System.Text.Json.JsonEncodedText.Encode("programs");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_errors = global::System.Text.Json.JsonEncodedText.Encode("errors");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_network = global::System.Text.Json.JsonEncodedText.Encode("network");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_kind = global::System.Text.Json.JsonEncodedText.Encode("kind");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_secret = global::System.Text.Json.JsonEncodedText.Encode("secret");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_control = global::System.Text.Json.JsonEncodedText.Encode("control");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_x = global::System.Text.Json.JsonEncodedText.Encode("x");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_y = global::System.Text.Json.JsonEncodedText.Encode("y");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_text = global::System.Text.Json.JsonEncodedText.Encode("text");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_key = global::System.Text.Json.JsonEncodedText.Encode("key");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_endX = global::System.Text.Json.JsonEncodedText.Encode("endX");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_endY = global::System.Text.Json.JsonEncodedText.Encode("endY");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_delta = global::System.Text.Json.JsonEncodedText.Encode("delta");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_sequence = global::System.Text.Json.JsonEncodedText.Encode("sequence");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_data = global::System.Text.Json.JsonEncodedText.Encode("data");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_devices = global::System.Text.Json.JsonEncodedText.Encode("devices");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_fixedPassword = global::System.Text.Json.JsonEncodedText.Encode("fixedPassword");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_previousToken = global::System.Text.Json.JsonEncodedText.Encode("previousToken");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_command = global::System.Text.Json.JsonEncodedText.Encode("command");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_report = global::System.Text.Json.JsonEncodedText.Encode("report");

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> Create_DateTimeOffset(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeOffsetConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Create_Int64(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<long>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<long>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int64Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffset
        {
            get => _DateTimeOffset ?? (_DateTimeOffset = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset)));
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => _Int32 ?? (_Int32 = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int)));
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long> Int64
        {
            get => _Int64 ?? (_Int64 = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long>)Options.GetTypeInfo(typeof(long)));
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            get => _String ?? (_String = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string)));
        }

        private void MessageSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TalraTro.Core.Message? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_kind, value.Kind);
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_secret, value.Secret);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_platform, value.Platform);
            writer.WriteBoolean(PropName_control, value.Control);
            writer.WriteString(PropName_action, value.Action);
            writer.WriteNumber(PropName_x, value.X);
            writer.WriteNumber(PropName_y, value.Y);
            writer.WriteString(PropName_text, value.Text);
            writer.WriteString(PropName_key, value.Key);
            writer.WriteNumber(PropName_endX, value.EndX);
            writer.WriteNumber(PropName_endY, value.EndY);
            writer.WriteNumber(PropName_delta, value.Delta);
            writer.WriteString(PropName_token, value.Token);
            writer.WriteNumber(PropName_size, value.Size);
            writer.WriteNumber(PropName_sequence, value.Sequence);
            writer.WriteString(PropName_hash, value.Hash);
            writer.WriteString(PropName_data, value.Data);
            writer.WritePropertyName(PropName_devices);
            DeviceInfoArraySerializeHandler(writer, value.Devices);
            writer.WriteBoolean(PropName_fixedPassword, value.FixedPassword);
            writer.WriteBoolean(PropName_online, value.Online);
            writer.WritePropertyName(PropName_details);
            DeviceDetailsSerializeHandler(writer, value.Details);
            writer.WriteString(PropName_previousToken, value.PreviousToken);
            writer.WriteBoolean(PropName_managed, value.Managed);
            writer.WritePropertyName(PropName_command);
            ManagedCommandSerializeHandler(writer, value.Command);
            writer.WritePropertyName(PropName_report);
            ManagedReportSerializeHandler(writer, value.Report);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] MessageCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Kind",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Secret",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Platform",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Control",
                ParameterType = typeof(bool),
                Position = 5,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Action",
                ParameterType = typeof(string),
                Position = 6,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "X",
                ParameterType = typeof(double),
                Position = 7,
                HasDefaultValue = true,
                DefaultValue = (double)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Y",
                ParameterType = typeof(double),
                Position = 8,
                HasDefaultValue = true,
                DefaultValue = (double)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Text",
                ParameterType = typeof(string),
                Position = 9,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Key",
                ParameterType = typeof(string),
                Position = 10,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "EndX",
                ParameterType = typeof(double),
                Position = 11,
                HasDefaultValue = true,
                DefaultValue = (double)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "EndY",
                ParameterType = typeof(double),
                Position = 12,
                HasDefaultValue = true,
                DefaultValue = (double)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Delta",
                ParameterType = typeof(int),
                Position = 13,
                HasDefaultValue = true,
                DefaultValue = (int)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Token",
                ParameterType = typeof(string),
                Position = 14,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Size",
                ParameterType = typeof(long),
                Position = 15,
                HasDefaultValue = true,
                DefaultValue = (long)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Sequence",
                ParameterType = typeof(int),
                Position = 16,
                HasDefaultValue = true,
                DefaultValue = (int)0,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Hash",
                ParameterType = typeof(string),
                Position = 17,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Data",
                ParameterType = typeof(string),
                Position = 18,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Devices",
                ParameterType = typeof(global::TalraTro.Core.DeviceInfo[]),
                Position = 19,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "FixedPassword",
                ParameterType = typeof(bool),
                Position = 20,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Online",
                ParameterType = typeof(bool),
                Position = 21,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Details",
                ParameterType = typeof(global::TalraTro.Core.DeviceDetails),
                Position = 22,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "PreviousToken",
                ParameterType = typeof(string),
                Position = 23,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Managed",
                ParameterType = typeof(bool),
                Position = 24,
                HasDefaultValue = true,
                DefaultValue = false,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Command",
                ParameterType = typeof(global::TalraTro.Core.ManagedCommand),
                Position = 25,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Report",
                ParameterType = typeof(global::TalraTro.Core.ManagedReport),
                Position = 26,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true
            }
        };
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS8604
