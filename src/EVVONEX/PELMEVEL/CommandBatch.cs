namespace EVVONEX.PELMEVEL
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using EVVONEX.PELMEVEL.RTS;

    /// <summary>
    /// Batches together multiple commands, can be serialized to later send as a group.
    /// Each command and its validation data are written through
    /// <see cref="SimSerializationTypeRegistry"/> into a single binary stream, which is
    /// prefixed with the number of commands and encoded as base-64.
    /// </summary>
    public class CommandBatch
    {
        /// <summary> Maximum number of bytes the stream buffer will grow to before being automatically trimmed. </summary>
        private const int MaxRetainCapacity = 1024 * 10;

        /// <summary> Data holder for the active serialization operation. </summary>
        private System.IO.MemoryStream mStream;

        /// <summary> Binary writer operating on the contents of <see cref="mStream"/>. </summary>
        private System.IO.BinaryWriter mWriter;

        /// <summary> Constructor </summary>
        public CommandBatch()
        {
            Size = 0;
            mStream = new System.IO.MemoryStream();
            mWriter = new System.IO.BinaryWriter(mStream);
        }

        /// <summary> Gets the number of commands in the batch </summary>
        public int Size { get; private set; }

        /// <summary> Gets a value indicating whether the batch contains any commands </summary>
        public bool HasCommands
        {
            get
            {
                return this.Size > 0;
            }
        }

        /// <summary>
        /// Adds a new command to the batch
        /// </summary>
        public void AddCommand(BuilderUserCommand command, ICommandValidationData validationData = null)
        {
            if (command == null)
            {
                return;
            }

            // The first command writes a 4-byte placeholder count; FinalizeBatch seeks back and
            // overwrites it with the real count.
            if (Size == 0)
            {
                // Room for one int at start of stream to store size. Size gets
                // stored last after serializing.
                mWriter.Write(Size);
            }

            // Commands and validation data are written in pairs, and Deserialize reads them back
            // in the same order. A null validationData is passed on to the registry as is.
            SimSerializationTypeRegistry.Instance.Write(mWriter, command);
            SimSerializationTypeRegistry.Instance.Write(mWriter, validationData);

            ++Size;
        }

        /// <summary>
        /// Closes the batch to further command serialization and encodes the
        /// serialized results into a string that can be later deserialized to
        /// rebuild the commands without the original command objects. CommandBatch
        /// may be reused after FinalizeBatch() is called, although existing commands will be dropped.
        /// </summary>
        /// <returns>String containing serialized batch or null if batch is empty.</returns>
        public string FinalizeBatch()
        {
            if (Size == 0)
            {
                return null;
            }

            // Read the end position before seeking back, since writing the count moves Position to
            // 4 and the real length would otherwise be lost.
            int bufferUsage = (int)mStream.Position;
            mStream.Position = 0;
            mWriter.Write(Size);

            // GetBuffer returns the whole internal array, which may be larger than the data, so
            // only bufferUsage bytes are encoded.
            byte[] buffer = mStream.GetBuffer();
            string data = Convert.ToBase64String(buffer, 0, bufferUsage);

            // Clearing the length lets the next AddCommand start over at position 0 with a new
            // placeholder. If the buffer grew past 10 KB, capacity is cut back to 10 KB so one big
            // batch does not keep a large buffer alive.
            mStream.SetLength(0);
            if (mStream.Capacity > MaxRetainCapacity)
            {
                mStream.Capacity = MaxRetainCapacity;
            }

            // Restore instance to state right after object construction
            // so the instance may be reused
            Size = 0;

            return data;
        }

        /// <summary>
        /// Deserializes the base-64 string as a set of batched commands
        /// </summary>
        public static List<KeyValuePair<BuilderUserCommand, ICommandValidationData>> Deserialize(string base64data)
        {
            // Throws FormatException if the text is not valid base-64. A count read from bad data
            // can make the list capacity below throw.
            byte[] buffer = Convert.FromBase64String(base64data);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
            {
                // The first int holds the number of commands in the batch
                int commandCount = reader.ReadInt32();
                // The count from the stream is trusted as the initial capacity and as the loop
                // limit.
                List<KeyValuePair<BuilderUserCommand, ICommandValidationData>> commands = new List<KeyValuePair<BuilderUserCommand, ICommandValidationData>>(commandCount);

                for (int i = 0; i < commandCount; ++i)
                {
                    BuilderUserCommand command = SimSerializationTypeRegistry.Instance.Read<BuilderUserCommand>(reader);
                    ICommandValidationData validationData = SimSerializationTypeRegistry.Instance.Read<ICommandValidationData>(reader);
                    commands.Add(new KeyValuePair<BuilderUserCommand, ICommandValidationData>(command, validationData));
                }

                return commands;
            }
        }
    }
}
