using PRIBEREN.Model.Definitions.Properties;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// One part of a bar with its cuts and machinings.
    /// </summary>
    public interface ILogiBarPart
    {
        Guid Guid { get; }
        ILogiCutData CutData { get; }
        List<ILogiMachining> MachiningData { get; }
        CutClassData CutClass { get; }
        bool IsMainPart { get; }
        string ProfileXmlHash { get; }
        bool IsProfileAxisInverted { get; }
    }
}
