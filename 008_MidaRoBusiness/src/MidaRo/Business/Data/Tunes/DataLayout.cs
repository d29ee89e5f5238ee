using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// Where the values of one axis or table lie in a model's calibration, and how a raw value
    /// turns into a scaled one (scaled = raw * scale + offset), as the definitions file says.
    /// </summary>
    internal sealed class DataLayout
    {
        private static readonly char[] separators = { ' ', '\t', '\r', '\n' };

        public DataLayout(XElement element)
        {
            this.Address = int.Parse((string)element.Attribute("address"), NumberStyles.HexNumber);
            this.Type = (string)element.Attribute("type");
            this.Scale = double.Parse((string)element.Attribute("scale") ?? "1", CultureInfo.InvariantCulture);
            this.Offset = double.Parse((string)element.Attribute("offset") ?? "0", CultureInfo.InvariantCulture);
            this.StockValues = ((string)element.Attribute("values") ?? string.Empty)
                .Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture))
                .ToArray();

            switch (this.Type)
            {
                case "uint8": this.Width = 1; this.MinRaw = byte.MinValue; this.MaxRaw = byte.MaxValue; break;
                case "int8": this.Width = 1; this.MinRaw = sbyte.MinValue; this.MaxRaw = sbyte.MaxValue; break;
                case "uint16": this.Width = 2; this.MinRaw = ushort.MinValue; this.MaxRaw = ushort.MaxValue; break;
                case "int16": this.Width = 2; this.MinRaw = short.MinValue; this.MaxRaw = short.MaxValue; break;
                default: throw new FormatException(string.Format("Unknown data type '{0}' in the definitions.", this.Type));
            }
        }

        public int Address { get; private set; }

        public string Type { get; private set; }

        public double Scale { get; private set; }

        public double Offset { get; private set; }

        public double[] StockValues { get; private set; }

        public int Count
        {
            get { return this.StockValues.Length; }
        }

        public int Width { get; private set; }

        public int MinRaw { get; private set; }

        public int MaxRaw { get; private set; }

        /// <summary>
        /// Values are big-endian.
        /// </summary>
        public int ReadRaw(byte[] data, int index)
        {
            int position = this.Address + index * this.Width;
            int value = this.Width == 1 ? data[position] : (data[position] << 8) | data[position + 1];
            if (this.MinRaw < 0 && value > this.MaxRaw)
                value -= this.Width == 1 ? 0x100 : 0x10000;
            return value;
        }

        public void WriteRaw(byte[] data, int index, int raw)
        {
            int position = this.Address + index * this.Width;
            if (this.Width == 1)
            {
                data[position] = (byte)raw;
            }
            else
            {
                data[position] = (byte)(raw >> 8);
                data[position + 1] = (byte)raw;
            }
        }

        public double ToScaled(int raw)
        {
            return raw * this.Scale + this.Offset;
        }

        /// <summary>
        /// The nearest raw value; it may lie outside what the type holds (see InRange).
        /// </summary>
        public int ToRaw(double scaled)
        {
            return (int)Math.Round((scaled - this.Offset) / this.Scale, MidpointRounding.AwayFromZero);
        }

        public bool InRange(int raw)
        {
            return raw >= this.MinRaw && raw <= this.MaxRaw;
        }

        public int Clamp(int raw)
        {
            return Math.Max(this.MinRaw, Math.Min(this.MaxRaw, raw));
        }
    }

    /// <summary>
    /// A model's calibration as the definitions file lays it out: its size, where it lies in a
    /// ROM file, and the layout of each axis (by id) and table.
    /// </summary>
    internal sealed class ModelLayout
    {
        private readonly Dictionary<string, DataLayout> axes;

        public ModelLayout(ModelDefinition model)
        {
            XElement element = model.Definition;
            this.CalibrationAddress = int.Parse((string)element.Attribute("calibrationAddress") ?? "0", NumberStyles.HexNumber);
            this.CalibrationSize = int.Parse((string)element.Attribute("calibrationSize") ?? "0", NumberStyles.HexNumber);
            this.axes = element.Elements("axis").ToDictionary(e => (string)e.Attribute("id"), e => new DataLayout(e));
        }

        public int CalibrationAddress { get; private set; }

        public int CalibrationSize { get; private set; }

        public DataLayout Axis(string id)
        {
            return this.axes[id];
        }

        public DataLayout Table(TableBase table)
        {
            return new DataLayout(table.Definition);
        }

        /// <summary>
        /// The calibration holding every axis's and table's stock values.
        /// </summary>
        public byte[] BuildStock(IEnumerable<DataLayout> layouts)
        {
            var data = new byte[this.CalibrationSize];
            foreach (DataLayout layout in layouts)
            {
                for (int i = 0; i < layout.Count; i++)
                    layout.WriteRaw(data, i, layout.Clamp(layout.ToRaw(layout.StockValues[i])));
            }
            return data;
        }
    }
}
