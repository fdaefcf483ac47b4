using System.Collections.Generic;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  /// <summary>
  /// A flat row of one signal table entry for the report; Parent names the table it came from.
  /// </summary>
  class SignalEntryModel
  {
    public ushort ASDU { get; set; } //идентификатор сигнала (адрес ASDU)
    public uint IOA { get; set; } //идентификатор сигнала (адрес IOA)
    public byte DataType { get; set; } //тип данных
    public ushort Period { get; set; } //циклический интервал передачи ASDU с неизменившимся значением
    public uint Options { get; set; } //опции передачи
    public ushort DataPointIdx { get; set; } //индекс значения в БД

    public string Parent { get; set; }
  }

  class ReportViewModel
  {
    public List<SignalEntryModel> SignalEntryList { get; private set; } = new List<SignalEntryModel>();

    /// <summary>
    /// Takes field-by-field copies, so later edits to the source entries do not change the report.
    /// A null list throws when the loop reads it.
    /// </summary>
    public ReportViewModel (List<SignalEntryModel> signalEntryList)
    {
      // The list is always empty at this point, so this call changes nothing.
      SignalEntryList.Clear ();
      foreach (var entryModel in signalEntryList)
        SignalEntryList.Add (new SignalEntryModel ()
        {
          ASDU = entryModel.ASDU,
          IOA = entryModel.IOA,
          DataType = entryModel.DataType,
          Period = entryModel.Period,
          Options = entryModel.Options,
          DataPointIdx = entryModel.DataPointIdx,
          Parent = entryModel.Parent,
        });
    }
  }
}
