/*
 * Orders blocks by a tilted vertical key: Y plus X scaled by the sine of ScanAngle, so X only
 * shifts the order of blocks with close Y values.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks;

public class BlockPositionComparer : IComparer<Block>
{
	public const double ScanAngle = 3.0;

	private double _offset;

	public BlockPositionComparer()
	{
		_offset = Math.Sin(ScanAngle.ToRadians());
	}

	public int Compare(Block a, Block b)
	{
		double keyA = a.Y + _offset * a.X;
		double keyB = b.Y + _offset * b.X;
		double difference = keyA - keyB;
		// A NaN difference fails both tests and compares as equal.
		if (!(difference < 0.0))
		{
			if (!(difference > 0.0))
			{
				return 0;
			}
			return 1;
		}
		return -1;
	}
}
