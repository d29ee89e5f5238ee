/*
 * Wraps a reflected method as a Member, with typed and untyped accessors, copying from another
 * member, and cloning.
 */
using System;
using System.Reflection;

sealed class MethodReference : Member
{
    MethodBase _method;

    public MethodBase GetMethod()
    {
        return this._method;
    }

    public void SetMethod(MethodBase method)
    {
        this._method = method;
    }

    public IntPtr GetFunctionPointer()
    {
        return this.GetMethod().MethodHandle.GetFunctionPointer();
    }

    public override object GetValue()
    {
        return this.GetMethod();
    }

    public override void SetValue(object info)
    {
        // Any value that is not a MethodBase throws InvalidCastException.
        this.SetMethod((MethodBase)info);
    }

    public override Member CopyFrom(Member drain)
    {
        // The member type is copied before the kind check, so a rejected drain still changes it.
        this.SetMemberType(drain.GetMemberType());

        if (drain.GetMemberKind() == MemberKind.Method)
        {
            this.SetMethod(((MethodReference)drain).GetMethod());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    public override Member Clone()
    {
        MethodReference method = new MethodReference();

        // The clone shares the same MethodBase reference as this instance.
        method.SetMethod(this._method);
        method.SetMemberType(this.GetMemberType());

        return method;
    }
}
