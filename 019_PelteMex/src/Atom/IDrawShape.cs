/*
 * Disposable shape contract that exposes only its ShapeDrawType, so callers must dispose it.
 */
using System;

namespace PelteMex.Atom;

public interface IDrawShape : IDisposable
{
	ShapeDrawType Type { get; }
}
