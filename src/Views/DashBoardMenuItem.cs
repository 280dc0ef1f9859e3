/*
 * Holds one dashboard menu entry: an Id, a display Title, and the page Type to open, which
 * defaults to DashBoardDetail.
 */
using System;


namespace MyResident.Views
{
	public class DashBoardMenuItem
	{
		public DashBoardMenuItem ()
		{
			TargetType = typeof(DashBoardDetail);
		}
		public int Id { get; set; }
		public string Title { get; set; }

		public Type TargetType { get; set; }
	}
}
