using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;

namespace Mirarex.Pdox.IO
{
	/// <summary>
	/// Represents a mirror of the <see cref="Directory"/> class.
	/// </summary>
	public static class CDirectory
	{
		/// <summary>
		/// Gets a collection of files under the resolvers current game path and mod path.
		/// </summary>
		/// <remarks>
		/// If the resolved path does not exist, 
		/// this method returns an empty <see cref="IList{T}"/>.</remarks>
		/// <param name="resolver">The path resolver to use to locate the current game path and mod path.</param>
		/// <param name="path">The path to the directory to find files within.</param>
		/// <param name="searchPattern">The search string to use to filter file names.
		/// <para>This parameter can be a combination of valid and invalid path segments, in which case the invalid parts are ignored.</para></param>
		/// <param name="searchOption">A value indicating whether to include all subdirectories.</param>
		/// <returns>The collection of files within the given path.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="resolver"/> or <paramref name="path"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="path"/> is empty.
		/// <para>-or-</para>
		/// <para><paramref name="searchPattern"/> is empty.</para></exception>
		/// <exception cref="ArgumentException"><paramref name="path"/> contains an invalid character(s).</exception>
		/// <exception cref="IOException"><paramref name="searchPattern"/> can be recognized as a relative path.</exception>
		public static IList<CFilePath> GetFiles(PathResolver resolver, string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			Contract.Ensures(Contract.Result<IList<CFilePath>>() != null);
			return GetFiles(CDirectoryPath.CreatePath(path, resolver), searchPattern, searchOption);
		}

		/// <summary>
		/// Gets a collection of files under the resolvers current game path and mod path.
		/// </summary>
		/// <remarks>
		/// If the resolved path does not exist, 
		/// this method returns an empty <see cref="IList{T}"/>.</remarks>
		/// <param name="path">The path to the directory to find files within.</param>
		/// <param name="searchPattern">The search string to use to filter file names.
		/// <para>This parameter can be a combination of valid and invalid path segments, in which case the invalid parts are ignored.</para></param>
		/// <param name="searchOption">A value indicating whether to include all subdirectories.</param>
		/// <returns>The collection of files within the given path.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="path"/> is empty.
		/// <para>-or-</para>
		/// <para><paramref name="searchPattern"/> is empty.</para></exception>
		/// <exception cref="ArgumentException"><paramref name="path"/> contains an invalid character(s).</exception>
		/// <exception cref="IOException"><paramref name="searchPattern"/> can be recognized as a relative path.</exception>
		public static IList<CFilePath> GetFiles(CDirectoryPath path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			Contract.Ensures(Contract.Result<IList<CFilePath>>() != null);
			return path.GetFiles(searchPattern, searchOption);
		}
	}
}
