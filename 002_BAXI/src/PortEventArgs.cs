/*
 * Event data holding a port name and a port number, each read and replaced through a pair of
 * same-named methods overloaded by parameter instead of properties.
 */
using System;

internal sealed class PortEventArgs : EventArgs
{
    private string portName;
    private int portNumber;
    public PortEventArgs(string name, int number)
    {
        this.portName = name;
        this.portNumber = number;
    }

    public string PortName()
    {
        return this.portName;
    }

    public void PortName(string name)
    {
        this.portName = name;
    }

    public int PortNumber()
    {
        return this.portNumber;
    }

    public void PortNumber(int number)
    {
        this.portNumber = number;
    }
}
