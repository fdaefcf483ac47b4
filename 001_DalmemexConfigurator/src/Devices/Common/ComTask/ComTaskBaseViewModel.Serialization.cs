/*
 * Binary and XML forms of a communication task. Serialize writes only the task header, and
 * Deserialize reads back its id and port A from it. SerializeXml wraps that binary as base64,
 * together with the port id and one element per data point. The three Load*Views hooks are empty
 * here for subclasses to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    public abstract partial class ComTaskBaseViewModel
    {
        #region Методы

        /// <summary>
        /// Empty by default; a subclass overrides it to add its views.
        /// </summary>
        protected virtual void LoadConfigViews()
        {
        }

        protected virtual void LoadDesignViews()
        {
        }

        protected virtual void LoadDebugViews()
        {
        }

        /// <summary>
        /// Writes the task header alone: type, id and a mask with one bit per port id, e.g. port
        /// id 3 gives ComPortIds 0x0008.
        /// </summary>
        public virtual byte[] Serialize()
        {
            // Only ComPortA contributes to the mask; with no port A the mask is 0, and Reserved is
            // eight zero bytes.
            ComTaskCfgHeader comTaskHeader = new ComTaskCfgHeader
            {
                Type = (byte)this.Type,
                Id = this.Id,
                ComPortIds = (ushort)(ComPortA == null ? 0 : (1 << ComPortA.Id)),
                Reserved = new byte[8],
            };

            // Data points are not part of this binary; SerializeXml writes them beside it.
            return Utility.GetBytes(comTaskHeader);
        }

        /// <summary>
        /// Reads the task header: takes its id, and as port A the free port whose bit is the
        /// lowest one set in ComPortIds.
        /// </summary>
        public virtual void Deserialize(byte[] data)
        {
            ComTaskCfgHeader header = Utility.FromBytes<ComTaskCfgHeader>(data);

            // Only the id is taken; the header's Type is not read back, so the task keeps its own
            // type.
            this.Id = header.Id;

            // Bits are scanned from 0 up to 15, lowest first; for a mask of 0x000A, bit 1 is tried
            // before bit 3.
            for (int i = 0; i < 16; i++)
            {
                if ((header.ComPortIds & (1 << i)) != 0)
                {
                    // If port 1 is absent or in use, ComPortA becomes null and the loop still
                    // stops, so bit 3 is not tried; with mask 0, ComPortA keeps its previous
                    // value.
                    ComPortA = AvailableComPortCollection.FirstOrDefault(x => x.Id == i && x.InUse == false);
                    break;
                }
            }

            // Runs in every case, after the choice of port A.
            GetAvailableComPortsA();
        }

        public virtual XmlNode SerializeXml(XmlDocument document)
        {
            XmlNode comTaskNode = document.CreateElement("ComTask");

            XmlAttribute nameAtr = document.CreateAttribute("Name");
            comTaskNode.Attributes.Append(nameAtr);
            nameAtr.Value = this.Name;

            XmlAttribute typeAtr = document.CreateAttribute("Type");
            comTaskNode.Attributes.Append(typeAtr);
            typeAtr.Value = this.Type.ToString();

            XmlNode configNode = document.CreateElement("Config");
            comTaskNode.AppendChild(configNode);
            // Serialize is virtual, so Binary holds whatever the actual subclass writes.
            configNode.AppendChild(CreateXmlNode(document, "Binary", Convert.ToBase64String(Serialize())));
            // This is the port id itself, e.g. "3", while the mask in Binary holds 0x0008; the
            // text is empty when there is no port A.
            configNode.AppendChild(CreateXmlNode(document, "ComPortIds", ComPortA == null ? "" : ComPortA.Id.ToString()));

            XmlNode dataPointsNode = document.CreateElement("DataPoints");
            comTaskNode.AppendChild(dataPointsNode);

            // One element per entry of DataPointList, in list order; an empty list leaves
            // DataPoints without children.
            foreach (DataPointMy dataPoint in DataPointList)
            {
                XmlNode dataPointNode = document.CreateElement("DataPoint");
                dataPointsNode.AppendChild(dataPointNode);

                // The values are cast to byte, so their numeric codes are passed rather than
                // member names.
                dataPointNode.AppendChild(CreateXmlNode(document, "AreaType", (byte)dataPoint.AreaType));
                dataPointNode.AppendChild(CreateXmlNode(document, "DataType", (byte)dataPoint.DataType));
                dataPointNode.AppendChild(CreateXmlNode(document, "AdditionalProperties", dataPoint.AdditionalProperties));
                dataPointNode.AppendChild(CreateXmlNode(document, "RelativeOffset", dataPoint.RelativeOffset));
                // Empty text when the point has no selected tag.
                dataPointNode.AppendChild(CreateXmlNode(document, "PlcTagAddress", dataPoint.SelectedTag == null ? "" : dataPoint.SelectedTag.Address.ToString()));
            }

            return comTaskNode;
        }

        /// <summary>
        /// The task's own points are DataPointMy, not IDataPoint, so the list holds the points of
        /// the nested sources.
        /// </summary>
        public virtual List<IDataPoint> GetDataPointList()
        {
            // Concatenates each source's list in source order; with no sources the result is
            // empty.
            return DataPointSourceList.SelectMany(source => source.GetDataPointList()).ToList();
        }

        #endregion
    }
}
