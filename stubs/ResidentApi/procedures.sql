-- Stand-in for the resident-society API server's stored procedures, which the MyResident app calls
-- through the generic sql endpoint by name ("sp_getVoterList", "GetSearchVehicle 5",
-- "sp_chkhallavailability '10-Jan-2026','12-Jan-2026'"). Each block below, after its
-- "-- procedure: NAME" line, is that procedure's SQL; the call's arguments are bound in order
-- as @p1, @p2 (a missing one is NULL; a dd-MMM-yyyy date becomes 'yyyy-MM-dd HH:mm:ss').

-- procedure: sp_getbloodgrouplist
select s.subid as subID, m.memberid as MemberID, f.blockno as BlockNo, s.membername as MemberName,
  s.relation as Relation, s.bloodgroup as BloodGroup, m.contactno as ContactNo
from submember s join membermst m on m.memberid = s.memberid join flats f on f.blockid = m.blockid
where m.active = 1 and s.bloodgroup not in ('', 'None')
order by m.blockid, s.membername;

-- procedure: sp_list_mobileuser
-- one row per member who signed in on a phone, with the latest sign-in and its device
select m.memberid, f.blockno, m.membername, m.usertype, l.lastlogin_dt, l.devicename
from (select memberid, devicename, max(lastlogin_dt) as lastlogin_dt from mobilelogin group by memberid) l
  join membermst m on m.memberid = l.memberid join flats f on f.blockid = m.blockid
order by l.lastlogin_dt desc;

-- procedure: sp_getVoterList
-- household members with a voter id (EPIC); active = the household is active, voted = 1 once
-- votingdata has a row for that person
select s.subid, m.memberid, f.blockno, s.membername, s.votersrno, s.voterid, m.active,
  exists(select 1 from votingdata v where v.subid = s.subid) as voted
from submember s join membermst m on m.memberid = s.memberid join flats f on f.blockid = m.blockid
where s.voterid <> ''
order by s.votersrno = 0, s.votersrno, m.blockid, s.membername;

-- procedure: GetVehicleOwner
-- active members for the gate screen; counts_member = the member's vehicle movements today
select f.blockid, f.blockno, m.memberid, m.membername, m.active,
  (select count(*) from vehicletrips t join membervehicle v on v.id = t.vehicleid
   where v.memberid = m.memberid and t.trackdatetime >= date('now','localtime')) as counts_member
from membermst m join flats f on f.blockid = m.blockid
where m.active = 1
order by f.blockid, m.membername;

-- procedure: GetSearchVehicle @p1
-- every vehicle (or only member @p1's); counts are today's movements of the vehicle and of its member
select v.id as vehicleid, v.memberid, v.vehiclename, f.blockno, m.membername, v.vehicleno, v.vehicletype,
  v.company, v.tracktype, v.trackdatetime,
  (select count(*) from vehicletrips t where t.vehicleid = v.id
   and t.trackdatetime >= date('now','localtime')) as counts_vehicle,
  (select count(*) from vehicletrips t join membervehicle w on w.id = t.vehicleid
   where w.memberid = v.memberid and t.trackdatetime >= date('now','localtime')) as counts_member,
  v.persons, v.move_reason
from membervehicle v join membermst m on m.memberid = v.memberid join flats f on f.blockid = m.blockid
where @p1 is null or v.memberid = @p1
order by f.blockid, m.membername, v.vehicleno;

-- procedure: sp_chkhallavailability @p1 @p2
-- Counts = bookings (blocked or confirmed) overlapping the days @p1 to @p2
select count(*) as Counts from hallbooking
where substr(eventstart, 1, 10) <= substr(@p2, 1, 10) and substr(eventend, 1, 10) >= substr(@p1, 1, 10);
