/*
 * Holds one element definition of a project: its id, amount, position text, last change time, an
 * external-bounds flag, and maps from bar and panel ids to origin guid/name pairs. It converts
 * that data to and from a tagged, versioned binary block. InitFrom reads the fields in the same
 * order ToBytes writes them, and branches on the stored version so older payloads still load, with
 * defaults for fields they lack. ToBytes always writes the current version's layout. All setters
 * are private, so only the full constructor and InitFrom fill the properties.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PRIBEREN.Model.Data
{
  public class LogiElementDefinitionData : IExternalDefinitionData
  {
    #region static fields
    /// <summary>
    /// Format version that ToBytes writes. InitFrom rejects any higher version and reads lower ones
    /// through per-version branches.
    /// </summary>
    private const int _Version = 6;
    #endregion static fields

    #region constructor
    /// <summary>
    ///   Empty constructor for user via Factory Method
    /// </summary>
    public LogiElementDefinitionData() { }

    public LogiElementDefinitionData(LogiProjectID projectID, int amount, string position,
      bool hasExternalBounds, DateTime lastChangedDate, Dictionary<BarID, List<Tuple<Guid, string>>> barOriginIds, 
      Dictionary<PanelID, Tuple<Guid, string>> panelOriginIds )
    {
      ProjectID = projectID;
      Amount = amount;
      Position = position;
      LastChangedDate = lastChangedDate;
      HasExternalBounds = hasExternalBounds;
      // Null maps become empty ones, so ToBytes can read Count and enumerate without null checks.
      BarOriginIds = barOriginIds ?? new Dictionary<BarID, List<Tuple<Guid, string>>>();
      PanelOriginIds = panelOriginIds ?? new Dictionary<PanelID, Tuple<Guid, string>>();
    }
    #endregion constructor

    #region public properties

    public LogiProjectID ProjectID { get; private set; }
    public int Amount { get; private set; }
    public string Position { get; private set; }
    public DateTime LastChangedDate { get; private set; }
    public bool HasExternalBounds { get; private set; }
    public IReadOnlyDictionary<BarID, List<Tuple<Guid, string>>> BarOriginIds { get; private set; } = new Dictionary<BarID, List<Tuple<Guid, string>>>();
    public IReadOnlyDictionary<PanelID, Tuple<Guid, string>> PanelOriginIds { get; private set; } = new Dictionary<PanelID, Tuple<Guid, string>>();
    #endregion public properties

    #region public methods
    #region IBinaryDataObject

    public string TypeId { get { return "LEDD"; } }

    public void InitFrom(byte[] bytes)
    {
      if ((bytes == null) || (bytes.Length == 0))
        throw new Exception("bytes == null || bytes.Length == 0");
      var reader = new BinaryReader(new MemoryStream(bytes));

      if (reader == null)
        throw new Exception("reader is null");

      // The leading string must equal TypeId, so bytes written for another object type fail here
      // before any field is read.
      var typeId = reader.ReadString();
      if (typeId != TypeId)
        throw new Exception("Wrong type");

      var version = reader.ReadInt32();
      if (version > _Version)
        throw new Exception("Wrong version");

      // 16 raw bytes, matching the Guid.ToByteArray output written by ToBytes.
      ProjectID = new LogiProjectID(new Guid(reader.ReadBytes(16)));

      Amount = reader.ReadInt32();
      Position = reader.ReadString();
      // The date is stored as ticks only, so the DateTime built here has Unspecified kind whatever
      // kind was written.
      LastChangedDate = new DateTime(reader.ReadInt64());
      // Version 0 payloads have no flag, so it defaults to false.
      HasExternalBounds = version >= 1 ? reader.ReadBoolean() : false;
      // Versions 3, 4 and 5 carry one extra boolean after the flag, which is read and dropped to
      // stay aligned. Version 4 skips one byte here, while versions 2 and 6 do not. ToBytes no
      // longer writes this value.
      if (version < _Version && version > 2)
        reader.ReadBoolean();

      // Payloads before version 2 hold neither map, so both properties keep their current values:
      // empty dictionaries on a fresh instance.
      if (version >= 2)
      {
        var barOriginIdsCount = reader.ReadInt32();
        var originIds = new Dictionary<BarID, List<Tuple<Guid, string>>>(barOriginIdsCount);
        for (int barOriginIdsIndex = 0; barOriginIdsIndex < barOriginIdsCount; barOriginIdsIndex++)
        {
          var barID = BinaryDataFactory.ReadBarID(reader);
          // Before version 4 each bar had exactly one origin id, so the count is implied as 1 and
          // is not read.
          int paramCount = version >= 4 ? reader.ReadInt32() : 1;
          var ids = new List<Tuple<Guid, string>>(paramCount);
          for (int param = 0; param < paramCount; param++)
          {
            var id = new Guid(reader.ReadBytes(16));
            // Names are stored from version 5 on; older entries get an empty name.
            var name = version < 5 ? string.Empty : reader.ReadString();
            ids.Add(Tuple.Create(id, name));
          }
          // Dictionary.Add throws if the same bar id appears twice in the payload.
          originIds.Add(barID, ids);
        }
        BarOriginIds = originIds;
      }
      if (version >= 2)
      {
        // The panel map follows the bar map directly: a count, then per entry a panel id, 16 guid
        // bytes and, from version 5, a name.
        var panelOriginIdsCount = reader.ReadInt32();
        var originPanelIds = new Dictionary<PanelID, Tuple<Guid, string>>(panelOriginIdsCount);
        for (int panelOriginIdsIndex = 0; panelOriginIdsIndex < panelOriginIdsCount; panelOriginIdsIndex++)
        {
          var panelID = BinaryDataFactory.ReadPanelID(reader);
          var id = new Guid(reader.ReadBytes(16));
          var name = version < 5 ? string.Empty : reader.ReadString();
          originPanelIds.Add(panelID, Tuple.Create(id, name));
        }
        PanelOriginIds = originPanelIds;
      }
    }

    /// <summary>
    /// Writes the version 6 layout: tag, version, id bytes, amount, position, ticks, flag, then the
    /// bar map with per-bar counts and names, then the panel map.
    /// </summary>
    public byte[] ToBytes()
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);

      writer.Write(TypeId);
      writer.Write(_Version);

      writer.Write(ProjectID.Value.ToByteArray());

      writer.Write(Amount);
      writer.Write(Position);
      writer.Write(LastChangedDate.Ticks);

      writer.Write(HasExternalBounds);
      writer.Write(BarOriginIds.Count);
      foreach (var barOriginId in BarOriginIds)
      {
        BinaryDataFactory.Write(writer, barOriginId.Key);
        writer.Write(barOriginId.Value.Count);
        foreach (var id in barOriginId.Value)
        {
          writer.Write(id.Item1.ToByteArray());
          writer.Write(id.Item2);
        }
      }
      writer.Write(PanelOriginIds.Count);
      foreach (var panelOriginId in PanelOriginIds)
      {
        BinaryDataFactory.Write(writer, panelOriginId.Key);
        writer.Write(panelOriginId.Value.Item1.ToByteArray());
        writer.Write(panelOriginId.Value.Item2);
      }

      return stream.ToArray();
    }
    #endregion IBinaryDataObject
    #endregion public methods
  }
}
