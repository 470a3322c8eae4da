/*
 * A journal entry of a client, held as raw text bytes under its own Guid.
 */
using System;

namespace Common.Interfaces.Data
{
    public interface IJournal
    {
        Guid Guid { get; }

        bool IsInDatabase { get; }

        IClient Client { get; set; }

        byte[] TextData { get; set; }

        void Save();
    }
}
