/*
 * Chooses which message class a JSON object becomes by reading its Type field, so the returned
 * instance is then filled from the same JObject. A known type name yields the matching subclass. A
 * missing, unparsable or unmatched value yields a plain MessageBase. On a parse failure the error
 * is printed to the console and the Type field is dropped before the fallback.
 */
using System;
using ZENLETIX.WebSocketServerLIB.Models;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;

namespace ZENLETIX.WebSocketServerLIB.JsonConverters
{
    public class WebSocketResponseConverter : JsonCreationConverter<MessageBase>
    {
        protected override MessageBase Create(Type objectType, JObject jObject)
        {
            // An object with no Type key skips the switch and goes straight to the MessageBase
            // fallback.
            if (FieldExists("Type", jObject))
            {
                try
                {
                    // Enum.Parse ignores case here, so "digital" and "DIGITAL" both select
                    // DigitalMessage. A name outside MessageType throws and lands in the catch.
                    // "Unknown" parses but matches no case, so it also falls through to
                    // MessageBase with its Type field still present.
                    switch ((MessageType)Enum.Parse(typeof(MessageType), (string)jObject["Type"], true))
                    {
                        case MessageType.Digital:
                            return new DigitalMessage();
                        case MessageType.Analog:
                            return new AnalogMessage();
                        case MessageType.SignedAnalog:
                            return new SignedAnalogMessage();
                        case MessageType.Serial:
                            return new SerialMessage();
                        case MessageType.Object:
                            return new ObjectMessage();
                        case MessageType.Registration:
                            return new RegistrationMessage();
                        case MessageType.Ready:
                            return new ReadyMessage();
                    }
                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine("WebSocketResponseConverter.Exception: {0}", ex.Message);
                    // Dropped, so filling in the plain MessageBase below does not fail on it.
                    jObject.Remove("Type");
                }
            }
            return new MessageBase();
        }

        /// <summary>
        /// An explicit JSON null still counts as present, because the indexer returns a null-typed
        /// token rather than null. The string cast then yields null, Enum.Parse throws, and the
        /// catch removes the field.
        /// </summary>
        private bool FieldExists(string fieldName, JObject jObject)
        {
            return jObject[fieldName] != null;
        }

    }
}
