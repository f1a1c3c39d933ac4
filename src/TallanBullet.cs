// A Talan weapon's bullet: it flies and collides as the other colliding bullets do.
public class TallanBullet : CollidingBullets
{
}
