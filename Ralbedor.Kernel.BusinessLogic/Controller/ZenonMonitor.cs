using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Sockets;
using Ralbedor.Kernel.Controller;

namespace Ralbedor.Kernel.BusinessLogic.Controller
{
    /// <summary>
    /// Монитор вывода информации на окно - монитор фирмы Зенон
    /// </summary>
    [Export(typeof(IWindowMonitorController))]
    public class ZenonMonitor : IWindowMonitorController
    {
        /// <summary>
        /// The display holds COL_NUM character cells side by side. Each glyph gives one byte per
        /// row and has ROW_NUM rows.
        /// </summary>
        private const byte COL_NUM = 8;
        private const byte ROW_NUM = 16;
        /// <summary>
        /// Every packet carries 8 × 16 = 128 data bytes. The full packet is the 8-byte header, the
        /// 128 data bytes and 1 checksum byte, so 137 bytes.
        /// </summary>
        private const byte DATA_SIZE = COL_NUM * ROW_NUM;
        /// <summary>
        /// All calls share these glyph arrays and their bytes are copied into the packet, so they
        /// must not be changed. Each must hold at least ROW_NUM bytes.
        /// </summary>
        private static byte[] _zero; //png-цифра 0
        private static byte[] _one; //png-цифра 1
        private static byte[] _two; //png-цифра 2
        private static byte[] _three; //png-цифра 3
        private static byte[] _four; //png-цифра 4
        private static byte[] _five; //png-цифра 5
        private static byte[] _six; //png-цифра 6
        private static byte[] _seven; //png-цифра 7
        private static byte[] _eight; //png-цифра 8
        private static byte[] _nine; //png-цифра 9
        private static byte[] _empty; //png-пробел
        private static byte[] _arrowPart1; //png-стрелка, часть 1
        private static byte[] _arrowPart2; //png-стрелка, часть 2
        private static byte[] _emptyPacket; //пустой packet (пакет без значимой информации)

        /// <summary>
        /// WindowManager registers this monitor under this key. It must differ from every other
        /// exported monitor's SystemID, because a duplicate makes Dictionary.Add throw during
        /// WindowManager's static initialisation.
        /// </summary>
        public virtual Guid SystemID
        {
            get { return new Guid("B0A16F95-3723-477F-9A59-F0F1B0779262"); }
        }

        static ZenonMonitor()
        {
            _zero = new byte[]
            {
            60, 126, 102, 102,
            102, 102, 102, 102,
            102, 102, 102, 102,
            102, 102, 126, 60
            };
            _one = new byte[]
            {
            24, 56, 120, 88,
            24, 24, 24, 24,
            24, 24, 24, 24,
            24, 24, 126, 126
            };
            _two = new byte[]
            {
            60, 126, 102, 102,
            6, 6, 12, 12,
            24, 24, 48, 48,
            96, 96, 126, 126
            };
            _three = new byte[]
            {
            60, 126, 102, 6,
            6, 6, 6, 28,
            28, 6, 6, 6,
            6, 102, 126, 60
            };
            _four = new byte[]
            {
            14, 30, 22, 54,
            38, 102, 102, 126,
            126, 6, 6, 6,
            6, 6, 6, 6
            };
            _five = new byte[]
            {
            126, 126, 96, 96,
            96, 96, 96, 124,
            126, 6, 6, 6,
            6, 102, 126, 60
            };
            _six = new byte[]
            {
            60, 126, 102, 96,
            96, 96, 96, 124,
            126, 102, 102, 102,
            102, 102, 126, 60
            };
            _seven = new byte[]
            {
            126, 126, 102, 6,
            6, 6, 12, 12,
            24, 24, 24, 24,
            24, 24, 24, 24
            };
            _eight = new byte[]
            {
            60, 126, 102, 102,
            102, 102, 102, 60,
            60, 102, 102, 102,
            102, 102, 126, 60
            };
            _nine = new byte[]
            {
            60, 126, 102, 102,
            102, 102, 102, 126,
            62, 6, 6, 6,
            6, 102, 126, 60
            };
            // This blank glyph is used for every character that has no mapping, space included.
            _empty = new byte[ROW_NUM];
            _arrowPart1 = new byte[ROW_NUM];
            _arrowPart1[7] = 0b_0111_1111;
            _arrowPart1[8] = 0b_0111_1111;
            _arrowPart2 = new byte[]
            {
            0b_0000_0000,
            0b_0000_0000,
            0b_0110_0000,
            0b_0011_0000,
            0b_0001_1000,
            0b_0000_1100,
            0b_0000_0110,
            0b_0000_0011,
            0b_0000_0011,
            0b_0000_0110,
            0b_0000_1100,
            0b_0001_1000,
            0b_0011_0000,
            0b_0110_0000,
            0b_0000_0000,
            0b_0000_0000
            };
            _emptyPacket = new byte[DATA_SIZE];
        }
        #region Реализация interface IWindowMonitorController

        /// <summary>
        /// Информация об окне, которое присылается при мигании при полном выводе информации на окно
        /// </summary>
        /// <param name="ip">ip-адрес монитора вывода окна</param>
        /// <param name="port">порт, через который подключен монитор вывода</param>
        /// <param name="windowNumber">номер окна</param>
        /// <param name="number">номер талона, который мигает</param>
        public virtual void BlinkInformation(string ip, int port, string windowNumber, string number)
        {
            // Blinking sends exactly the same packet as showing, so this monitor gets no separate
            // blink command.
            var data = _getString(windowNumber, number);
            // A new UDP client is made for each call. The datagram is sent once and no reply is
            // awaited. Socket errors go to the caller.
            using (var client = new UdpClient())
            {
                client.Send(data, data.Length, ip, port);
            }
        }

        /// <summary>
        /// Информация об окне, которое присылается при полном выводе информации на окно
        /// </summary>
        /// <param name="ip">ip-адрес монитора вывода окна</param>
        /// <param name="port">порт, через который подключен монитор вывода</param>
        /// <param name="windowNumber">номер окна</param>
        /// <param name="number">номер талона</param>
        public virtual void ShowInformation(string ip, int port, string windowNumber, string number)
        {
            var data = _getString(windowNumber, number);
            using (var client = new UdpClient())
            {
                client.Send(data, data.Length, ip, port);
            }
        }

        /// <summary>
        /// Очистить информацию на окне
        /// </summary>
        public void ClearInformation(string ip, int port)
        {
            // All-zero data blanks every cell, and its checksum is 0.
            var data = _getPacket(new byte[DATA_SIZE]);
            using (var client = new UdpClient())
            {
                client.Send(data, data.Length, ip, port);
            };
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Cells 0–2 hold the window number aligned left, cell 3 is always blank and cells 4–7 hold
        /// the ticket number aligned right. Example: window "05" and ticket "123" give "05 " + " "
        /// + " 123". Padding never shortens a string, so only the first 3 and 4 characters are
        /// used. A null argument throws.
        /// </summary>
        public static byte[] _getString(string window, string ticket)
        {
            var windowText = window.PadRight(3).ToCharArray();
            var ticketText = ticket.PadLeft(4).ToCharArray();
            return _getString(
                windowText[0], windowText[1], windowText[2],
                ' ',
                ticketText[0], ticketText[1], ticketText[2], ticketText[3]
            );
        }

        /// <summary>
        /// Получение пакета из строки
        /// </summary>
        /// <param name="c1">Символ #1</param>
        /// <param name="c2">Символ #2</param>
        /// <param name="c3">Символ #3</param>
        /// <param name="c4">Область вывода #1 для текста</param>
        /// <param name="c5">Символ #4</param>
        /// <param name="c6">Область вывода #2 для текста</param>
        /// <param name="c7">Символ #5</param>
        /// <param name="c8">Символ #6</param>
        /// <returns>Пакет</returns>
        private static byte[] _getString(char c1, char c2, char c3, char c4, char c5, char c6, char c7, char c8)
        {
            // Layout is row by row: the byte for row j of cell p sits at index j*8+p.
            var data = new byte[DATA_SIZE];
            _insertSymbol(data, _getSymbolPost(c1), 0);
            _insertSymbol(data, _getSymbolPost(c2), 1);
            _insertSymbol(data, _getSymbolPost(c3), 2);
            _insertSymbol(data, _getSymbolPost(c4), 3);
            _insertSymbol(data, _getSymbolPost(c5), 4);
            _insertSymbol(data, _getSymbolPost(c6), 5);
            _insertSymbol(data, _getSymbolPost(c7), 6);
            _insertSymbol(data, _getSymbolPost(c8), 7);

            return _getPacket(data);
        }

        /// <summary>
        /// Получение пакета для заполнения поля информации\
        /// </summary>
        /// <param name="data">поле информации\</param>
        /// <returns>пакет байт данных</returns>
        private static byte[] _getPacket(byte[] data)
        {
            // The order is fixed: header, then the 128 data bytes, then a checksum taken over the
            // data only, without the header.
            var packet = new List<byte>();
            packet.AddRange(_getHeader());
            packet.AddRange(data);
            packet.Add(_getDataCrc(data));
            return packet.ToArray();
        }

        /// <summary>
        /// Расчет дополнительного байта. Пока не ясно как это работает
        /// </summary>
        /// <param name="data">поле информации</param>
        /// <returns>дополнительный байт</returns>
        private static byte _getDataCrc(byte[] data)
        {
            int crc = 0;
            // Exactly DATA_SIZE bytes are read, so data must hold at least 128 bytes. The int sum
            // cannot overflow, since it is at most 128*255 = 32640. Example: bytes summing to 300
            // give 300 % 256 = 44.
            for (int i = 0; i < DATA_SIZE; i++)
            {
                crc += data[i];
            }
            return (byte)(crc % 256);
        }

        /// <summary>
        /// This fixed 8-byte prefix is a new array on every call, so a packet never shares it.
        /// </summary>
        private static byte[] _getHeader()
        {
            //единственный нормальный вариант получить байты эти данных
            return new byte[] { 0xE0, 0x00, 0xFF, 0, 0, 0x80, (byte)'a', (byte)'_' };
        }

        /// <summary>
        /// Вставка png-картинки в территорию области вывода пакета
        /// </summary>
        /// <param name="data">Территория </param>
        /// <param name="symbol">png-картинка в виде массива байт</param>
        /// <param name="position">позиция куда нужно вставить картинку</param>
        private static void _insertSymbol(byte[] data, byte[] symbol, byte position)
        {
            for (var j = 0; j < ROW_NUM; j++)
            {
                // position must be 0..COL_NUM-1. Position 8 would land on index (j+1)*8, which is
                // cell 0 of the next row, and on the last row it would go past the end of the
                // array.
                data[j * COL_NUM + position] = symbol[j];
            }
        }

        /// <summary>
        /// Получить посл-ность байт для указанного символа
        /// </summary>
        /// <param name="c">Символ</param>
        /// <returns>массив байт, соответствующий символу</returns>
        private static byte[] _getSymbolPost(char c)
        {
            // Only digits, '-' and '>' have glyphs, so letters and all other characters show
            // blank. "->" in two adjacent cells puts the two arrow parts side by side.
            switch (c)
            {
                case '0':
                    return _zero;
                case '1':
                    return _one;
                case '2':
                    return _two;
                case '3':
                    return _three;
                case '4':
                    return _four;
                case '5':
                    return _five;
                case '6':
                    return _six;
                case '7':
                    return _seven;
                case '8':
                    return _eight;
                case '9':
                    return _nine;
                case '-':
                    return _arrowPart1;
                case '>':
                    return _arrowPart2;
                default:
                    return _empty;
            }
        }

        #endregion
    }
}
