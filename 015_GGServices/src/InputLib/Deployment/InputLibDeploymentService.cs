/*
 * Turns universal trigger and keyboard shortcut models into the little-endian byte records the
 * native input library expects, and sends them through IInputLibService.SendCommand under command
 * 0. Each public method serializes its input into records, packs them into one payload and sends
 * it in a single call. It catches InputLibException, so callers only see true or false. A record
 * is 24 bytes: an 8-byte header holding a per-record command and the description length 16, then a
 * 16-byte description. Clearing sends a header-only record with length 0 instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GG.Interop.Services.InputLib;
using GG.Models.Exceptions;
using GG.Models.InputLib;
using GG.Models.InputLib.Serializable;
using SteelSeries.GG.Logging;

namespace GG.Services.InputLib.Deployment
{
    public class InputLibDeploymentService : IInputLibDeploymentService
    {
        /// <summary>
        /// Length of the description part of every record; the header adds 8 more bytes, so each
        /// trigger takes 24.
        /// </summary>
        private const int UniversalTriggerDescriptionSize = 0x10;
        /// <summary>
        /// Command number passed to SendCommand for every call here, including clears and
        /// shortcuts; the operation itself is told apart by the command field inside each record.
        /// </summary>
        private const int CommandUniversalTrigger = 0;

        private readonly ILogger _logger;
        private readonly IInputLibService _inputLibService;

        public InputLibDeploymentService(ILogger logger, IInputLibService inputLibService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _inputLibService = inputLibService ?? throw new ArgumentNullException(nameof(inputLibService));
        }

        /// <summary>
        /// Sends a single 8-byte record whose command is ILUTTID_CONFIG_CLEAR and whose length is
        /// 0. Returns false only when the input library reports a nonzero result, which SendCommand
        /// raises as InputLibException.
        /// </summary>
        public bool ClearUniversalTriggers()
        {
            var clearCommand = CreateClearCommand();

            try
            {
                _inputLibService.SendCommand(CommandUniversalTrigger, clearCommand);
            }
            catch (InputLibException ex)
            {
                _logger.Error(ex, "Error clearing universal triggers");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes each trigger with ILUTTID_CONFIG_ADD and sends all of them in one payload. An
        /// empty list, or any trigger whose combo data can't be parsed, yields an empty payload;
        /// then nothing is sent and the method still returns true.
        /// </summary>
        public bool AddUniversalTriggers(IList<UniversalTrigger> universalTriggers)
        {
            IList<SerializableUniversalTrigger> serializedTriggers = [];
            foreach (var universalTrigger in universalTriggers)
            {
                serializedTriggers.Add(universalTrigger.Serialize(UniversalTriggerTypeId.ILUTTID_CONFIG_ADD));
            }
            var payload = SerializeUniversalTrigger(serializedTriggers);

            if (payload.Length == 0)
            {
                return true;
            }
            
            _logger.Debug($"Deploying UniversalTriggers: {payload}");

            try
            {
                _inputLibService.SendCommand(CommandUniversalTrigger, payload);
            }
            catch (InputLibException ex)
            {
                _logger.Error(ex, "Error adding universal triggers");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as AddUniversalTriggers, but each record carries ILUTTID_CONFIG_REMOVE;
        /// removing two triggers, for example, sends one 48-byte payload.
        /// </summary>
        public bool RemoveUniversalTriggers(IList<UniversalTrigger> universalTriggers)
        {
            IList<SerializableUniversalTrigger> serializedTriggers = [];
            foreach (var universalTrigger in universalTriggers)
            {
                serializedTriggers.Add(universalTrigger.Serialize(UniversalTriggerTypeId.ILUTTID_CONFIG_REMOVE));
            }
            var payload = SerializeUniversalTrigger(serializedTriggers);

            if (payload.Length == 0)
            {
                return true;
            }

            _logger.Debug($"Deploying UniversalTriggers: {payload}");

            try
            {
                _inputLibService.SendCommand(CommandUniversalTrigger, payload);
            }
            catch (InputLibException ex)
            {
                _logger.Error(ex, "Error removing universal triggers");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one 24-byte record for a single shortcut and sends it; a shortcut whose trigger
        /// data can't be parsed leaves the payload empty, so nothing is sent and true is returned.
        /// </summary>
        public bool SetKeyboardShortcut(KeyboardShortcut shortcut)
        {
            var serializedTrigger = shortcut.Serialize();
            var payload = SerializeKeyboardShortcut(serializedTrigger);

            if (payload.Length == 0)
            {
                return true;
            }

            _logger.Debug($"Deploying UniversalTriggers: {payload}");

            try
            {
                _inputLibService.SendCommand(CommandUniversalTrigger, payload);
            }
            catch (InputLibException ex)
            {
                _logger.Error(ex, "Error setting keyboard shortcut");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one 24-byte record per trigger and concatenates them in input order. Layout:
        /// command at 0, length at 4, kind at 8, tie at 9, type at 10, page at 11, the 16-bit HID
        /// code at 12, modifier at 14, direction at 15, the supports-modifiers flag at 16 and the
        /// target id at 20; bytes 17 to 19 stay zero. A failure on any one trigger discards the
        /// whole batch and returns an empty array rather than a partial payload.
        /// </summary>
        private byte[] SerializeUniversalTrigger(IList<SerializableUniversalTrigger> serializedTriggers)
        {
            List<byte[]> byteArrList = new List<byte[]>(0);
            int count = 0;
            foreach (SerializableUniversalTrigger triggerData in serializedTriggers)
            {
                int num = UniversalTriggerDescriptionSize;
                byte[] bytes = new byte[8 + num];
                AddUint32ToByteArray((uint) triggerData.Command, 0, bytes);
                AddUint32ToByteArray((uint) num, 4, bytes);
                bytes[8] = (byte) triggerData.Kind;
                bytes[9] = (byte) triggerData.Tie;
                UniversalTriggerCombo triggerCombo;
                try
                {
                    // TriggerData is JSON describing the key combo; a parse exception and a JSON
                    // null both end in the empty result below.
                    triggerCombo = JsonSerializer.Deserialize<UniversalTriggerCombo>(triggerData.TriggerData);
                }
                catch (Exception ex)
                {
                    _logger.Debug("There was an error deserializing UniversalTriggerCombo: " + ex.Message);
                    return [];
                }
                if (triggerCombo == null)
                    return [];
                bytes[10] = triggerCombo.Type;
                bytes[11] = triggerCombo.Page;
                AddUint16ToByteArray(triggerCombo.HIDCode, 12, bytes);
                bytes[14] = triggerCombo.Modifier;
                bytes[15] = (byte) triggerCombo.Direction;
                bytes[16] = triggerCombo.SupportsModifiers;
                AddUint32ToByteArray((uint) triggerData.TargetId, 20, bytes);
                byteArrList.Add(bytes);
                // Running total used only to size the stream; three triggers give 72 bytes.
                count += bytes.Length;
            }
            using (MemoryStream memoryStream = new MemoryStream(count))
            {
                foreach (byte[] buffer in byteArrList)
                    memoryStream.Write(buffer, 0, buffer.Length);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Builds the same 24-byte layout as SerializeUniversalTrigger for one shortcut, but with
        /// fixed header values: command 3, kind 1 and tie 0. Byte 16 is never written here, so it
        /// stays zero, and the shortcut id goes to offset 20.
        /// </summary>
        private byte[] SerializeKeyboardShortcut(SerializableKeyboardShortcut serializedKeyboardShortcut)
        {
            List<byte[]> byteArrList = new List<byte[]>(0);
            int count = 0;
            int num = UniversalTriggerDescriptionSize;
            byte[] bytes = new byte[8 + num];
            AddUint32ToByteArray(3, 0, bytes);
            AddUint32ToByteArray((uint) num, 4, bytes);
            bytes[8] = 1;
            bytes[9] = 0;
            ComboTrigger comboTrigger;
            try
            { 
                comboTrigger = JsonSerializer.Deserialize<ComboTrigger>(serializedKeyboardShortcut.TriggerData);
            }
            catch (Exception ex)
            {
                _logger.Debug("Unable to deserialize ComboTrigger " + ex.Message);
                return [];
            }
            if (comboTrigger == null)
                return [];
            bytes[10] = comboTrigger.Type;
            bytes[11] = comboTrigger.Page;
            AddUint16ToByteArray(comboTrigger.HIDCode, 12, bytes);
            bytes[14] = comboTrigger.Modifier;
            bytes[15] = (byte) comboTrigger.Direction;
            AddUint32ToByteArray((uint) serializedKeyboardShortcut.Id, 20, bytes);
            byteArrList.Add(bytes);
            count += bytes.Length;
            using (MemoryStream memoryStream = new MemoryStream(count))
            {
                foreach (byte[] buffer in byteArrList)
                    memoryStream.Write(buffer, 0, buffer.Length);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Writes the low byte first: 0x1234 becomes 0x34 then 0x12. The caller must leave two
        /// bytes of room at offset.
        /// </summary>
        private static void AddUint16ToByteArray(ushort val, int offset, byte[] bytes)
        {
            bytes[offset] = (byte) (val & 0xFF);
            bytes[offset + 1] = (byte) ((val >> 8) & 0xFF);
        }

        /// <summary>
        /// Little-endian like AddUint16ToByteArray: 0x01020304 is written as 04 03 02 01 from
        /// offset through offset+3.
        /// </summary>
        private static void AddUint32ToByteArray(uint val, int offset, byte[] bytes)
        {
            bytes[offset] = (byte) (val & 0xFFU);
            bytes[offset + 1] = (byte) ((val >> 8) & 0xFFU);
            bytes[offset + 2] = (byte) ((val >> 0x10) & 0xFFU);
            bytes[offset + 3] = (byte) ((val >> 0x18) & 0xFFU);
        }

        /// <summary>
        /// The clear record is only the header: the clear command in the first four bytes and a
        /// zero description length, so no description follows.
        /// </summary>
        private static byte[] CreateClearCommand()
        {
            var clearCommand = new byte[8];
            AddUint32ToByteArray((uint)UniversalTriggerTypeId.ILUTTID_CONFIG_CLEAR, 0, clearCommand);
            AddUint32ToByteArray(0x00, 4, clearCommand);
            return clearCommand;
        }
    }
}
