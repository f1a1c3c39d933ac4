// Gun types, numbered as OutcastBridge.ObjectTypes. The lance's number is not known and no gun handed
// to a bullet has it, so every colliding bullet ends at its first hit.
public enum GunType
{
    Lance = -2
}
