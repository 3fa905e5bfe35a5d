/*
 * Declares a component contract with a name, an index and a run interval, plus asynchronous Init,
 * Run and Dispose. Run reports progress and takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	/// <summary>
	/// Sync.Import.IDefaultAccountComponentService抽象出共用代码，太激进了，实现不灵活，在使用时也可能出问题，所以增加本接口，有用到的地方就用本接口代替IDefaultAccountComponentService。
	/// </summary>
	public interface IGoogleAccountCommonComponentService
	{
		public string Name { get; }
		public int Index { get; }
		public TimeSpan Interval { get; }
		Task Init();
		Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
		Task Dispose();
	}
}
