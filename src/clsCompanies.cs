/*
 * Pairs a 64-bit company id with a company name, declared outside any namespace.
 */
using System;

class clsCompanies
{
    private Int64 _id;
    private string _companyname;

    public Int64 id
    {
        get { return _id; }
        set { _id =  value;}
    }

    public string companyname
    {
        get { return _companyname; }
        set { _companyname = value; }
    }
}
