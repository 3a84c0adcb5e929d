/*
 * Saves and restores a window's position and state as text. It reads and writes the user32
 * WINDOWPLACEMENT structure and turns its raw marshaled bytes into a Base64 string, which callers
 * can store and later hand back. The three private structs follow the native layout in sequence:
 * eleven ints, so Marshal.SizeOf gives 44 bytes, which encode to a 60-character string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Mirarex.Validator
{
	public static class WindowPlacement
	{
		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public RECT(int left, int top, int right, int bottom)
			{
				Left = left;
				Top = top;
				Right = right;
				Bottom = bottom;
			}
		}

		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int X;
			public int Y;

			public POINT(int x, int y)
			{
				X = x;
				Y = y;
			}
		}

		[Serializable]
		[StructLayout(LayoutKind.Sequential)]
		private struct WINDOWPLACEMENT
		{
			public int length;
			public int flags;
			public int showCmd;
			public POINT minPosition;
			public POINT maxPosition;
			public RECT normalPosition;
		}

		[DllImport("user32.dll")]
		static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll")]
		static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		const int SW_SHOWNORMAL = 1;
		const int SW_SHOWMINIMIZED = 2;

		/// <summary>
		/// Expects a string produced by GetPlacement; null or empty does nothing. The decoded bytes
		/// are copied into unmanaged memory of the struct's size, read back as WINDOWPLACEMENT, and
		/// the memory is freed before SetWindowPlacement is called. A window saved minimized comes back
		/// shown normally.
		/// </summary>
		public static void SetPlacement(IntPtr windowHandle, string base64string)
		{
			if (string.IsNullOrEmpty(base64string)) return;

			var placement = new WINDOWPLACEMENT();

			byte[] wpByte = Convert.FromBase64String(base64string);

			int size = Marshal.SizeOf(placement);
			IntPtr allocHGlobal = Marshal.AllocHGlobal(size);
			Marshal.Copy(wpByte, 0, allocHGlobal, size);
			placement = (WINDOWPLACEMENT)Marshal.PtrToStructure(allocHGlobal, placement.GetType());
			Marshal.FreeHGlobal(allocHGlobal);
			placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;

			SetWindowPlacement(windowHandle, ref placement);
		}

		/// <summary>
		/// Marshals the placement read from the window into unmanaged memory, copies those bytes
		/// into an array and Base64-encodes them, so the result round-trips through SetPlacement.
		/// </summary>
		public static string GetPlacement(IntPtr windowHandle)
		{
			var placement = new WINDOWPLACEMENT();
			GetWindowPlacement(windowHandle, out placement);

			int size = Marshal.SizeOf(placement);
			byte[] placementArray = new byte[size];

			IntPtr pointer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(placement, pointer, true);
			Marshal.Copy(pointer, placementArray, 0, size);
			Marshal.FreeHGlobal(pointer);

			return Convert.ToBase64String(placementArray);
		}
	}
}
