-- Stand-in for the resident-society API server's data: a small fictitious society (names and
-- numbers are made up) with the lookup lists, so every page of the MyResident app can be used
-- from a new database file. Receipts, bookings, complaints and notices are made through the app.

insert into usertypes(id, name) values (1, 'Member'), (2, 'Complaint Desk'), (3, 'Hall Manager'),
  (4, 'Treasurer'), (5, 'Election Desk'), (6, 'Festival Collector'), (7, 'Festival Accounts'),
  (8, 'Secretary'), (9, 'Committee Member'), (10, 'Gate Security');

insert into switches(name, enabled) values ('hallbooking', 1), ('maintenance', 1), ('complaint', 1), ('addvehicle', 1);
-- The app as published on the store: the version the phone installs.
insert into storeapps(bundleid, version) values ('com.zaldazo.calvotro', '1.0');

insert into flats(blockid, category, rowno, blockno, firstname, secondname) values
  (1, 'Flat', 'A', 'A-101', 'Asha Verma', 'Rohan Verma'),
  (2, 'Flat', 'A', 'A-102', 'Kiran Rao', ''),
  (3, 'Flat', 'A', 'A-103', 'Vikram Shah', 'Leela Shah'),
  (4, 'Flat', 'B', 'B-201', 'Meera Iyer', ''),
  (5, 'Flat', 'B', 'B-202', 'Sanjay Patel', 'Nita Patel'),
  (6, 'Flat', 'B', 'B-203', 'Farah Khan', ''),
  (7, 'Flat', 'C', 'C-301', 'Deepak Nair', 'Anita Nair'),
  (8, 'Flat', 'C', 'C-302', 'Gopal Das', '');

-- The period and its tenant charge come before the members, so the tenant is charged by trigger.
insert into YearMaintenance(yearfromto, amount, tenantcharge) values ('2025-2026', 12000, 3000);

insert into membermst(memberid, blockid, membername, membertype, contactno, alternateno, whatsappno, email, active, usertype) values
  (1, 1, 'Asha Verma', 'Owner', '9000000001', '', '9000000001', 'asha@example.com', 1, 0),
  (2, 2, 'Kiran Rao', 'Owner', '9000000002', '9000000012', '9000000002', '', 1, 1),
  (3, 3, 'Neha Joshi', 'Tenant', '9000000003', '', '', '', 1, 1),
  (4, 4, 'Meera Iyer', 'Owner', '9000000004', '', '9000000004', '', 1, 4),
  (5, 5, 'Sanjay Patel', 'Owner', '9000000005', '', '9000000005', '', 1, 8),
  (6, 6, 'Farah Khan', 'Owner', '9000000006', '', '', '', 1, 3),
  (7, 7, 'Deepak Nair', 'Owner', '9000000007', '', '9000000007', '', 1, 2),
  (8, 8, 'Gopal Das', 'Owner', '9000000008', '', '', '', 1, 10),
  (9, 3, 'Vikram Shah', 'Owner', '9000000009', '', '9000000009', '', 1, 5),
  (10, 5, 'Ravi Menon', 'Tenant', '9000000010', '', '', '', 0, 1);

insert into submember(memberid, membername, gender, relation, occupation, bloodgroup, birthdate, votersrno, voterid) values
  (1, 'Asha Verma', 'Female', 'Self', 'Doctor', 'O+', '1975-04-12 00:00:00', 0, 'ZZA0000001'),
  (1, 'Rohan Verma', 'Male', 'Spouse', 'Business', 'B+', '1972-09-03 00:00:00', 0, 'ZZA0000002'),
  (1, 'Isha Verma', 'Female', 'Daughter', 'Student', 'None', '2010-01-20 00:00:00', 0, ''),
  (2, 'Kiran Rao', 'Male', 'Self', 'Engineer', 'A+', '1980-06-15 00:00:00', 0, 'ZZA0000003'),
  (2, 'Lata Rao', 'Female', 'Mother', 'None', 'AB+', '1950-11-30 00:00:00', 0, 'ZZA0000004'),
  (3, 'Neha Joshi', 'Female', 'Self', 'Teacher', 'O-', '1990-02-02 00:00:00', 0, ''),
  (4, 'Meera Iyer', 'Female', 'Self', 'Accountant', 'B-', '1978-08-08 00:00:00', 0, 'ZZA0000005'),
  (5, 'Sanjay Patel', 'Male', 'Self', 'Lawyer', 'A-', '1970-03-25 00:00:00', 0, 'ZZA0000006'),
  (5, 'Nita Patel', 'Female', 'Spouse', 'None', 'None', '1973-07-19 00:00:00', 0, 'ZZA0000007'),
  (6, 'Farah Khan', 'Female', 'Self', 'Retired', 'O+', '1955-12-01 00:00:00', 0, 'ZZA0000008'),
  (7, 'Deepak Nair', 'Male', 'Self', 'Banker', 'B+', '1982-05-05 00:00:00', 0, 'ZZA0000009'),
  (8, 'Gopal Das', 'Male', 'Self', 'Business', 'A+', '1968-10-10 00:00:00', 0, 'ZZA0000010'),
  (9, 'Vikram Shah', 'Male', 'Self', 'Architect', 'AB-', '1976-01-01 00:00:00', 0, 'ZZA0000011');

insert into sharefund(blockid, recno, recddate, sharefund) values
  (1, 'SF-1', '2020-04-01 00:00:00', 500), (2, 'SF-2', '2020-04-01 00:00:00', 500),
  (3, 'SF-3', '2020-04-02 00:00:00', 500), (4, 'SF-4', '2020-04-02 00:00:00', 500),
  (5, 'SF-5', '2020-04-03 00:00:00', 500), (6, 'SF-6', '2020-04-03 00:00:00', 500),
  (7, 'SF-7', '2020-04-04 00:00:00', 500), (8, 'SF-8', '2020-04-04 00:00:00', 500);

insert into Committee(yearfromto, memberid, description) values
  ('2025-2026', 5, 'Secretary'), ('2025-2026', 4, 'Treasurer'), ('2025-2026', 1, 'Chairperson');

insert into events(id, eventname, shortdetails, alias, usertype, eventsid) values
  (1, 'Navratri Utsav', 'Collection for Navratri', 'Navratri', 6, 1),
  (2, 'Ganesh Utsav', 'Collection for Ganesh Utsav', 'Ganesh', 6, 2),
  (3, 'Diwali Celebration', 'Collection for Diwali', 'Diwali', 6, 3),
  (11, 'Navratri Expenses', 'Expenses of Navratri', 'Navratri', 7, 11),
  (12, 'Ganesh Expenses', 'Expenses of Ganesh Utsav', 'Ganesh', 7, 12),
  (13, 'Diwali Expenses', 'Expenses of Diwali', 'Diwali', 7, 13);

insert into complainttypes(compfor) values ('Cleaning'), ('Electrical'), ('Lift'), ('Parking'), ('Plumbing'), ('Security');
insert into reviewtypes(compfor) values ('Suggestion'), ('Review'), ('Appreciation');
insert into hallevents(events) values ('Birthday'), ('Engagement'), ('Meeting'), ('Religious Function'), ('Wedding Reception');
insert into vehicletypes(vehicletype) values ('Bicycle'), ('Car'), ('Scooter'), ('Motorcycle');
insert into vehiclecompanies(company) values ('Bajaj'), ('Honda'), ('Hyundai'), ('Maruti'), ('Tata'), ('Other');
insert into vehiclereasons(id, reasonname) values (1, 'Office'), (2, 'Market'), (3, 'School'), (4, 'Hospital'), (5, 'Out of Town');

insert into membervehicle(memberid, vehiclename, vehicleno, vehicletype, company, updateby) values
  (1, 'Swift', 'ZZ01AB0001', 'Car', 'Maruti', 1),
  (2, 'Activa', 'ZZ01AB0002', 'Scooter', 'Honda', 1),
  (5, 'Nexon', 'ZZ01AB0005', 'Car', 'Tata', 1);
