/*
 * Declares a disposable row source that is opened, stepped with MoveNext, read through Current and
 * closed.
 */
using System;
using System.Collections;

namespace Renvaren.Controls.SmartGrid {
	public interface IDataConnector: IDisposable {
		bool	Open();
		bool	IsOpen {get;}
		void	Close();
		bool	MoveNext();
		IList	Current { get;}
		Mapping	Mapping { get;}
	}
}
