# Writes animations.txt (read by MyAnimation.ReadXML): per animation a name, the fps, then one line per 1/30 s frame:
# pose_<mayaFrameIdx>,damage, collision, collision2, hitArea as {X Y W(idth) H(eight)} (local to the fighter, facing right, feet at 0,0, -Y up)
# Poses: 0 stand 1 walk 2 crouch 3 jump 4 punch 5 kick 6 low kick 7 uppercut 8 hit 9 fall 10 lying 11 block 12 win 13 throw 14 special 15 dash 16 low punch 17 high kick
B = {'S': (-50, -300, 100, 300), 'C': (-55, -190, 110, 190), 'A': (-50, -280, 100, 220), 'E': (0, 0, 0, 0),
     'lp': (30, -280, 130, 60), 'hp': (30, -290, 160, 70), 'mk': (30, -190, 150, 60), 'hk': (30, -300, 170, 80),
     'cp': (30, -150, 130, 50), 'ck': (30, -60, 170, 60), 'sw': (30, -50, 190, 50), 'up': (20, -340, 110, 200),
     'jk': (20, -160, 130, 100), 'th': (30, -260, 90, 200), 'bd': (0, -280, 140, 260), 'ox': (-140, -300, 280, 300)}
# name: hurtbox, then segments count*pose[:damage:hitbox]
A = '''
MoveForward S 1*1
MoveBackward S 1*1
Stance_Mid S 1*0
Stance_Low S 1*0
Idle_Mike S 1*0
Idle_Sid S 1*0
Idle_Cyndi S 1*0
Idle_Li S 1*0
Crouch C 1*2
JumpLanded S 2*2
JumpUp A 1*3
JumpForward A 1*3
JumpBackward A 1*3
DashForward S 1*15
DashBackward S 5*15
Block_High S 1*11
Block_Low C 1*11
Attack_Jab S 1*0 1*4:4:lp 1*0
Attack_LowPunch C 1*2 1*16:4:cp 1*2
Attack_MidPunch S 2*0 1*4:7:hp 3*0
Attack_MidPunchFar S 3*0 1*4:8:hp 3*0
Attack_KaratePunch S 2*0 1*4:8:hp 3*0
Attack_Fierce S 3*0 2*4:10:hp 3*0
Attack_KungfuPunches S 1*0 1*4:3:lp 1*0 1*4:3:lp 1*0 1*4:4:lp 1*0
Attack_Uppercut S 2*2 2*7:9:up 4*0
Attack_StandLowKick S 1*0 1*6:5:mk 2*0
Attack_LightHighKick S 1*0 1*5:5:mk 2*0
Attack_AdvStandLowKick S 2*0 1*6:6:ck 3*0
Attack_HighKick S 3*0 2*17:10:hk 3*0
Attack_Roundhouse S 3*0 2*17:11:hk 4*0
Attack_SideKick S 3*0 2*5:9:mk 3*0
Attack_SideKickHigh S 3*0 2*17:10:hk 3*0
Attack_SoccerKick S 3*0 2*5:10:mk 4*0
Attack_AxeKick S 5*17 1*5:8:hk 4*0
Attack_CrouchKick C 1*2 1*6:5:ck 2*2
Attack_Sweep C 3*2 2*6:9:sw 4*2
Attack_ChunSweep C 3*2 2*6:9:sw 4*2
Attack_SlideSweep C 2*2 3*6:9:sw 4*2
Attack_Throw S 1*0 1*13:1:th 3*0
Throw S 10*13
SuperThrow S 12*13
DeflectedThrow S 5*8
JumpPunch A 1*3 3*4:7:jk 3*3
JumpKick A 1*3 3*5:8:jk 3*3
JumpKick2 A 2*3 3*5:10:jk 3*3
Attack_DropKick A 2*3 3*5:10:jk 3*3
Attack_DropKickLight A 1*3 3*5:7:jk 3*3
Attack_WireJumpKick A 2*3 3*17:10:jk 3*3
Special_DragonPunch S 1*7:12:up 4*7:0:up 3*3
Special_DragonPunchHigh S 1*7:14:up 5*7:0:up 3*3
Special_WireKickLight S 1*7:6:up 4*17:5:up 3*3
Special_WireKick S 1*7:7:up 5*17:6:up 3*3
Special_FireballSlow S 4*14 3*0
Special_Fireball S 4*14 3*0
Special_AirFireballSlow A 4*14 1*3
Special_AirFireballFast A 4*14 1*3
Special_NinjaStar S 4*14 2*0
Special_NinjaStarHard S 4*14 2*0
Special_Kunai S 4*14 2*0
Special_KunaiHeavy S 4*14 2*0
Special_Freeze S 4*14 3*0
Special_FreezeSlow S 4*14 3*0
Special_Meteor S 4*14 3*0
Special_MeteorSlow S 4*14 3*0
Alien_TwinBall S 4*14 3*0
Alien_TwinBallUp S 4*14 3*0
Special_DivingKick A 8*5:10:jk
Special_DivingKickLong A 9*5:12:jk
Special_ShadowKick C 2*2 3*6:10:sw 4*2
Special_ShadowKickHigh S 2*0 3*17:12:hk 4*0
Jeffy_SuperThrow S 3*15 3*13:1:th 4*0
Jeffy_ShoulderChargeLight S 2*15 6*15:10:bd 3*0
Jeffy_ShoulderCharge S 2*15 8*15:13:bd 4*0
Special_PunchCombo S 1*15 2*4:4:hp 1*15 2*4:4:hp 3*0
Special_PunchComboLong S 1*15 2*4:4:hp 1*15 2*4:4:hp 1*15 2*4:5:hp 3*0
Special_Headbutt S 2*15 5*15:10:bd 3*0
Special_HeadbuttHeavy S 2*15 6*15:12:bd 3*0
Special_BallLight A 1*15:4:bd
Special_Ball A 1*15:5:bd
Special_TeleportKickFake S 4*14 1*0
Special_TeleportKick S 3*14 3*17:11:hk 4*0
Special_TornadoKickLight S 1*17 4*17:3:ox 3*0
Special_TornadoKickHeavy S 1*17 6*17:3:ox 3*0
Special_YangKickLight S 1*5 4*5:3:mk 3*0
Special_YangKick S 1*5 6*5:3:mk 3*0
Special_FlyingKickLow A 2*3 6*5:10:jk
Special_FlyingKick A 2*3 8*5:12:jk
Ultimate_Abe S 6*14 3*0
Ultimate_Jeffy S 5*14 4*13:15:bd 5*0
Ultimate_Boxer S 4*14 3*4:6:hp 1*15 3*4:6:hp 1*15 3*4:8:hp 5*0
Ultimate_Li S 6*14 1*0
Ultimate_Alien S 6*14 1*0
Ultimate_SomeGirl S 4*14 2*5:5:mk 1*4 2*4:5:hp 1*5 2*5:5:hk 1*4 2*7:8:up 5*0
Ultimate_Stomp S 4*3 3*6 3*0
Ultimate_Meteor S 6*14 3*0
Hit_High_Short S 3*8
Hit_Mid_Short S 3*8
Hit_High S 5*8
Hit_Mid S 5*8
Hit_Crouch_Short C 3*8
Hit_Crouch C 5*8
Hit_Stun S 1*8
Hit_Frozen S 1*8
Hit_Thrown S 1*8
Hit_SuperThrown S 1*8
Fall A 18*9 E 1*10
GetUp E 6*2
Dead E 1*10
Win S 4*12
'''

R = '{X:%d Y:%d W:%d H:%d}'
out = []
maya = 0
for line in A.strip().split('\n'):
    f = line.split()
    out += [f[0], '30']
    hurt = B[f[1]]
    for seg in f[2:]:
        if seg in B:
            hurt = B[seg]
            continue
        p = seg.split(':')
        n, pose = map(int, p[0].split('*'))
        dmg, hit = (int(p[1]), B[p[2]]) if len(p) > 1 else (0, B['E'])
        if dmg == 0:
            hit = B['E']
        for i in range(n):
            out.append('pose_%d,%d, %s, %s, %s' % (pose, dmg, R % hurt, R % B['E'], R % hit))
    out.append('')
open(__file__.replace('.py', '.txt'), 'w').write('\n'.join(out))
