/*
 * Decodes one 16-bit frame word that is passed in directly or read from a byte buffer with LEndTo.
 * The low two bits must equal the FreeDepthFrame type, or a FrameFormatException is thrown.
 */
using System;
using System.Collections.Generic;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data {
	public class FreeDepthFrame : IFrameRaw {
		public FrameRawType FrameType { get; private set; }
		public ushort Depth { get; private set; }

		public FreeDepthFrame(IEnumerable<byte> buffer) : this(buffer.LEndTo<UInt16>()) { }

		public FreeDepthFrame(UInt16 rawValue) {
			var preficx = rawValue & 0x03;
			if (preficx != (UInt16)FrameRawType.FreeDepthFrame) {
				throw new FrameFormatException();
			}

			FrameType = FrameRawType.FreeDepthFrame;
			// Bits 2 to 12 hold the depth and bits 13 to 15 are dropped, so Depth ranges from 0 to
			// 2047. For example, 0x2191 >> 2 gives 0x864, and masking with 0x7ff leaves 0x064,
			// which is 100.
			Depth = (UInt16)((rawValue >> 2) & 0x7ff);
		}

		public override string ToString() {
			return String.Format("Type: {0}\tDepth: {1} dmSW\n", (int)FrameType, Depth);
		}
	}
}
