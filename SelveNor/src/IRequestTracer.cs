/*
 * Traces request lines, wraps text writers and exposes its trace file.
 */
using System;
using System.IO;
using SelveNor.FTA;
using SelveNor.DefaultServices;

namespace SelveNor
{
	public interface IRequestTracer: IDisposable
	{
		void WriteLine(string line);
		TextWriter GetWriter(TextWriter writer);

		ITraceFile TraceFile { get; }
	}
}
