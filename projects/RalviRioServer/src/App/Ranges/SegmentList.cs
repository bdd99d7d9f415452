/*
 * Subtract removes every segment of b from r and returns what is left of r as an unordered list of
 * pieces.
 */
using System;
using System.Collections.Generic;

namespace App.Ranges
{
	public class SegmentItem : SegmentBase
	{
		public SegmentItem()
		{
		}
	}

	public class SegmentList : List<Segment>
	{
		public static SegmentList Subtract(Segment r, SegmentList b)
		{
			var a = new SegmentList();
			a.Add(r);
			for (int i = 0; i < b.Count; i++)
			{
				Segment bx = b[i];
				for (int j = 0; j < a.Count; j++)
				{
					Segment ax = a[j];
					if (bx.Overlaps(ax))
					{
						// j-- keeps the next piece from being skipped. Example: r=(0,10),
						// b=[(3,2)] leaves (0,3) and (5,5).
						a.RemoveAt(j--);
						if (bx.Start > ax.Start)
							a.Add(new Segment(ax.Start, bx.Start - ax.Start));
						if (bx.Start + bx.Length >= ax.Start + ax.Length)
							continue;
						a.Add(new Segment(bx.Start + bx.Length, ax.Start + ax.Length - bx.Start - bx.Length));
					}
				}
			}
			return a;
		}

		public SegmentList()
		{
		}
	}
}
