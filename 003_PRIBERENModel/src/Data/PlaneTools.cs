using System;
using System.Collections.Generic;
using System.IO;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Data
{
  public class PlaneTools : IBinaryDataObject
  {
    #region static fields
    /// <summary>
    /// Only version 0 exists; InitFrom rejects any higher version.
    /// </summary>
    private const int _Version = 0;
    #endregion static fields

    #region notifying properties

    /// <summary>
    /// Each list is exposed read-only, so every change goes through Add or Remove and sets
    /// DataChanged.
    /// </summary>
    private readonly List<CutPlaneTool> _CutPlaneTools = new List<CutPlaneTool>();
    public IReadOnlyList<CutPlaneTool> CutPlaneTools => _CutPlaneTools;

    private readonly List<SplitTool> _SplitTools = new List<PRIBEREN.Model.Bar.WorkTools.SplitTool>();
    public IReadOnlyList<SplitTool> SplitTools => _SplitTools;
    #endregion notyfying properties

    #region public attributes

    #region public properties
    /// <summary>
    ///   Is set always True if any change is done, is reset by ToBytes
    /// </summary>
    public bool DataChanged { get; private set; }
    #endregion public properties

    #region public methods
    public void Add(CutPlaneTool tool)
    {
      _CutPlaneTools.Add(tool);
      DataChanged = true;
    }

    public void Add(SplitTool tool)
    {
      _SplitTools.Add(tool);
      DataChanged = true;
    }

    /// <summary>
    /// DataChanged is set even when the tool was not in the list and nothing was removed.
    /// </summary>
    public void Remove(CutPlaneTool tool)
    {
      _CutPlaneTools.Remove(tool);
      DataChanged = true;
    }

    public void Remove(SplitTool tool)
    {
      _SplitTools.Remove(tool);
      DataChanged = true;
    }

    #endregion public methods
    #endregion public attributes

    #region constructor

    public PlaneTools()
    {
    }
    #endregion constructor

    #region serialization

    #region IBinaryDataObject

    public string TypeId { get { return "SPTO"; } }

    public void InitFrom(byte[] bytes)
    {
      if ((bytes == null) || (bytes.Length == 0))
        throw new Exception("bytes == null || bytes.Length == 0");
      var reader = new BinaryReader(new MemoryStream(bytes));

      if (reader == null)
        throw new Exception("reader is null");

      var typeId = reader.ReadString();
      if (typeId != TypeId)
        throw new Exception("Wrong type");

      var version = reader.ReadInt32();
      if (version > _Version)
        throw new Exception("Wrong version");

      // Layout: a count of cut-plane tools, each as id then plane, followed by a count of split
      // tools, each also as id then plane.
      var cptCount = reader.ReadInt32();

      // Tools are appended, so calling this on a filled instance keeps the old entries next to the
      // loaded ones.
      for (int stId = 0; stId < cptCount; stId++)
      {
        var id = BinaryDataFactory.ReadCutPlaneID(reader);
        var plane = BinaryDataFactory.ReadPlane(reader);
        _CutPlaneTools.Add(new CutPlaneTool(plane, id));
      }

      var stCount = reader.ReadInt32();

      for (int stId = 0; stId < stCount; stId++)
      {
        var id = BinaryDataFactory.ReadBarSplitSourceID(reader);
        var plane = BinaryDataFactory.ReadPlane(reader);
        _SplitTools.Add(new SplitTool(plane, id));
      }
    }

    public byte[] ToBytes()
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);

      writer.Write(TypeId);
      writer.Write(_Version);

      writer.Write(_CutPlaneTools.Count);

      foreach (var cpt in _CutPlaneTools)
      {
        BinaryDataFactory.Write(writer, cpt.Id);
        BinaryDataFactory.Write(writer, cpt.Geometry);
      }

      writer.Write(_SplitTools.Count);

      foreach (var st in _SplitTools)
      {
        BinaryDataFactory.Write(writer, st.Id);
        BinaryDataFactory.Write(writer, st.Geometry);
      }

      // The flag is cleared only after every field has been written.
      DataChanged = false;
      return stream.ToArray();
    }
    #endregion IBinaryDataObject
    #endregion serialization
  }
}
