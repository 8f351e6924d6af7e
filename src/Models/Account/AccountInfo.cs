/*
 * Plain data holder pairing a string key and value with a description; the properties store and
 * return fields without validation.
 */
using System;

namespace Models.Account
{
internal   class AccountInfo
    {
private String key_;
private String value_;
private String description_;

public String Key
{
set{key_ = value;}
get{return key_;}
}


public String Value
{set{value_ = value;}
get{return value_;}
}

public String Description
{set{description_ = value;}
get{return description_;}

}

    }
}
